/*
 * Sends request packets to a service over HTTP. Create returns an HttpCaller holding the shard id
 * and version. Entrance fills unset request fields from those values, posts the binary-serialized
 * packet and deserializes the reply. EndPointName and ServiceUrl must be set before Entrance is
 * called.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using Zenberex.BelreMex.Contract.Data;

namespace BelreMex.Service.Utils
{
    public static class ServiceCallerFactory
    {
        public static ICaller Create(CallerType type, int shardId, int version)
        {
            return new HttpCaller() { RentId = shardId, Version = version };
        }
    }

    /// <summary>
    /// 以 HTTP POST 发送二进制序列化的请求包，读回响应包；服务不可达时抛出 TimeoutException
    /// </summary>
    public class HttpCaller : ICaller
    {
        public string EndPointName { get; set; }
        public string ServiceUrl { get; set; }
        public int RentId { get; set; }
        public int Version { get; set; }

        public ResponsePacket Entrance(RequestPacket request)
        {
            // Zero counts as unset, so a request's own nonzero version or shard id takes
            // precedence over the caller's values.
            if (request.Version == 0) request.Version = Version;
            if (request.ShardId == 0) request.ShardId = RentId;
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(ServiceUrl);
            http.Method = "POST";
            http.Timeout = 30000;
            http.ContentType = "application/octet-stream";
            http.Headers["EndPointName"] = EndPointName;
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                using (Stream body = http.GetRequestStream())
                {
                    formatter.Serialize(body, request);
                }
                using (WebResponse response = http.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    return (ResponsePacket)formatter.Deserialize(stream);
                }
            }
            catch (WebException ex) when (ex.Response == null)
            {
                // When the exception carries no HTTP response, the server could not be reached or
                // did not answer in time, and this becomes a TimeoutException. Errors that do
                // carry a response propagate as WebException.
                throw new TimeoutException(ex.Message, ex);
            }
        }
    }
}
