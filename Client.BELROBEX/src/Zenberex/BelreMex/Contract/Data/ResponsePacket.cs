/*
 * Binary-serializable reply from the services: a state code, a message, the server time and named
 * result items. A missing key reads as null, and the typed readers also give null when the value
 * is absent or of another type. DataCenterServerCaller builds one locally with state -408 when the
 * service cannot be reached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Zenberex.BelreMex.Contract.Data
{
    /// <summary>
    /// 服务响应包
    /// </summary>
    [Serializable]
    public class ResponsePacket
    {
        public ResponsePacket()
        {
            ResultItems = new Dictionary<string, object>();
        }

        /// <summary>
        /// Chaining to this() creates the items dictionary, so ResultItems is never null after
        /// construction.
        /// </summary>
        public ResponsePacket(int state, string message) : this()
        {
            State = state;
            Message = message;
        }

        public ResponsePacket(ResultMark mark, string message) : this((int)mark, message)
        {
        }

        /// <summary>
        /// 状态，大于 0 为成功
        /// </summary>
        public int State { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// 服务端耗时(毫秒)
        /// </summary>
        public long ElapsedTime { get; set; }

        /// <summary>
        /// 结果项
        /// </summary>
        public Dictionary<string, object> ResultItems { get; private set; }

        public object GetResultItemValue(string key)
        {
            object val;
            return ResultItems.TryGetValue(key, out val) ? val : null;
        }

        public DataTable GetDataTableItemValue(string key)
        {
            // The as-cast gives null for a value of another type instead of throwing.
            return GetResultItemValue(key) as DataTable;
        }

        public string GetStringItemValue(string key)
        {
            object val = GetResultItemValue(key);
            // A missing key returns null, not an empty string.
            return val == null ? null : val.ToString();
        }

        public override string ToString()
        {
            return "State:" + State + ",Message:" + Message + ",Items:" + string.Join(",", ResultItems.Keys.ToArray());
        }
    }

    public static class ResultState
    {
        public const int Success = 1;
    }

    public enum ResultMark
    {
        no = 0
    }
}
