/*
 * Reads a dictionary value, giving default(T) when the dictionary is null or the key is missing.
 */
using System.Collections.Generic;

namespace XFrame.Util
{
    public static class DictionaryUtil
    {
        /// <summary>
        /// 取值，键不存在时为默认值
        /// </summary>
        public static T Get<T>(IDictionary<string, T> dic, string key)
        {
            T val;
            return dic != null && dic.TryGetValue(key, out val) ? val : default(T);
        }
    }
}
