/*
 * Binary-serializable request sent to the services: an action name, keyed parameters and optional
 * paging. Version and shard id are filled in by HttpCaller when left at 0. Each packet gets a
 * fresh GUID id when it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenberex.BelreMex.Contract.Data
{
    /// <summary>
    /// 服务请求包
    /// </summary>
    [Serializable]
    public class RequestPacket
    {
        public RequestPacket(string action)
        {
            Action = action;
            Id = Guid.NewGuid().ToString("N");
            Parameters = new Dictionary<string, object>();
        }

        /// <summary>
        /// 请求的方法名
        /// </summary>
        public string Action { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// 分库标识
        /// </summary>
        public int ShardId { get; set; }

        public Pager Pager { get; set; }

        /// <summary>
        /// 请求ID
        /// </summary>
        public string Id { get; private set; }

        public Dictionary<string, object> Parameters { get; private set; }

        public void SetParameter(string key, object value)
        {
            // Indexer assignment, so setting a key again replaces its earlier value.
            Parameters[key] = value;
        }

        public override string ToString()
        {
            // Produces text such as "GetList(id=5,name=a)"; null values print as nothing after
            // "=".
            return Action + "(" + string.Join(",", Parameters.Select(p => p.Key + "=" + p.Value)) + ")";
        }
    }

    /// <summary>
    /// 分页
    /// </summary>
    [Serializable]
    public class Pager
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
