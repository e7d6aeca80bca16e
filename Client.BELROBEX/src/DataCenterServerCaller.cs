/*
 * Sends request packets to the data-center service. Each call builds a fresh caller with the
 * request's shard id and version 3, points it at the configured URL under a fixed endpoint name,
 * and turns an unreachable-service TimeoutException into a response with state -408 and the error
 * text.
 */
using System;

using BelreMex.Service.Utils;
using Zenberex.BelreMex.Contract.Data;

namespace Client.BELROBEX
{
    /// <summary>
    /// 数据中心服务调用
    /// </summary>
    public class DataCenterServerCaller
    {
        readonly string END_POINT_NAME = "XunPeiSOADataGeter";

        public string ServiceUrl
        {
            get
            {
                // A null configured URL becomes an empty string.
                return XFrame.Util._c.IfNull(AppUtil.XunPeiSoaUrl);
            }
        }

        /// <summary>
        /// 调用入口地址
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns></returns>
        public ResponsePacket Entrance(RequestPacket request)
        {
            var caller = ServiceCallerFactory.Create(CallerType.Ep, request.ShardId, 3);
            caller.EndPointName = END_POINT_NAME;
            caller.ServiceUrl = ServiceUrl;

            if (0 == request.Version)
                request.Version = 3;

            try
            {
                return caller.Entrance(request);
            }
            catch (System.TimeoutException timeout)
            {
                return new ResponsePacket(-408, string.Format("0:数据中心服务接口无法连接[{0}]", timeout.Message));
            }
        }
    }
}
