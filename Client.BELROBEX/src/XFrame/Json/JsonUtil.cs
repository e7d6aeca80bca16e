/*
 * Serializes any object to JSON text using Newtonsoft's default settings.
 */
using Newtonsoft.Json;

namespace XFrame.Json
{
    public static class JsonUtil
    {
        public static string ObjectToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
