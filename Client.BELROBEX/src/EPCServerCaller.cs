/*
 * Sends request packets to the EPC service whose address comes from the EPC.SOA.URL setting, using
 * the HTTPS endpoint name when that address contains "https". Construction fails when the setting
 * is empty. Entrance defaults the packet version to 3 and turns timeouts into a -408 response.
 */
using System;
using System.Linq;
using System.Configuration;
using System.IO;

using BelreMex.Service.Utils;
using Zenberex.BelreMex.Contract.Data;
using XFrame.Json;

namespace Client.BELROBEX
{
    public class EPCServerCaller
    {
        readonly string END_POINT_NAME = "EPCSOADataGeter";
        readonly string END_POINT_NAME_HTTPS = "XunPeiSOADataGeter";

        public EPCServerCaller()
        {
            // Throwing here prevents an instance without an address; Loger.WriteServerLog catches
            // this and reports false.
            if (string.IsNullOrEmpty(this.ServiceUrl))
            {
                throw new Exception("服务请求地址不存在！");
            }
        }

        public string ServiceUrl
        {
            get
            {
                return XFrame.Util._c.IfNull(ConfigurationManager.AppSettings["EPC.SOA.URL"]);
            }
        }

        /// <summary>
        /// 调用入口地址
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns></returns>
        public ResponsePacket Entrance(RequestPacket request)
        {
            var caller = ServiceCallerFactory.Create(CallerType.Ep, 0, 0);
            caller.EndPointName = ServiceUrl.ToLower().Contains("https") ? END_POINT_NAME_HTTPS : END_POINT_NAME;
            caller.ServiceUrl = ServiceUrl;

            // A version of 0 is treated as unset and becomes 3; other values pass through
            // unchanged.
            if (0 == request.Version)
                request.Version = 3;

            // Only timeouts become a -408 packet; other exceptions reach the caller.
            try
            {
                var response = caller.Entrance(request);

                return response;
            }
            catch (System.TimeoutException timeout)
            {
                return new ResponsePacket(-408, string.Format("0:EPC服务接口无法连接[{0}]", timeout.Message));
            }
        }
    }
}
