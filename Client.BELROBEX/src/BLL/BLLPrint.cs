/*
 * Builds request packets for print-related back-end actions, sends them through a server caller
 * and returns the response packet or a value taken from it. The print methods each create a new
 * BelreMexERPServerCaller for the tenant in AppUtil.RentId and a service URL. They then name a
 * PrintAction method, fill parameters from their arguments and the AppUtil session values, and
 * call Entrance. GetServerUtcDate and GetMacForPrint go through DataCenterServerCaller instead.
 * The class has no fields, so calls share no state and need no particular order. Failures are
 * either logged with the response still returned, or caught and replaced by a fallback value.
 */
using System;
using System.Collections.Generic;
using BelreMex.Service.Utils;
using XFrame.Data;
using XFrame.Util;
using Zenberex.BelreMex.Contract.Data;
using System.Data;
using Client.BELROBEX.Forms.Common;

namespace Client.BELROBEX.BLL
{
    public class BLLPrint
    {

        #region 获取打印数据等

        /// <summary>
        /// 获取单据打印页面
        /// </summary>
        /// <returns></returns>
        public ResponsePacket GetPrintInfo(string flagId, string docId, string rdlcId, string localversion, string isview = "", string parameterId = "")
        {
            // A fresh caller is built on every call, aimed at the tenant in AppUtil.RentId and the
            // bar-code service URL.
            BelreMexERPServerCaller belremexServer = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            //构建请求对象,action为请求后台的方法名，如果请求多个参数，以;隔开，第一个参数为与后台约定的方法名
            RequestPacket model = new RequestPacket("PrintAction.GetPrintInfo");
            //分库标识
            model.ShardId = AppUtil.RentId;
            model.SetParameter("flag_id", flagId);
            model.SetParameter("doc_id", docId);
            // Here rdlc_id is sent after conversion by _c.ToInt, whereas GetPrintStyle forwards
            // its rdlcId string as received.
            model.SetParameter("rdlc_id", _c.ToInt(rdlcId));
            model.SetParameter("localversion", localversion);
            // parameterId and isview default to empty strings, so both keys are sent even when the
            // caller leaves them out.
            model.SetParameter("parameterId", parameterId);
            model.SetParameter("chainid", AppUtil.ChainId);
            model.SetParameter("rentid", AppUtil.RentId);
            model.SetParameter("userId", AppUtil.ErpUserId);
            model.SetParameter("isview", isview);
            ResponsePacket result = belremexServer.Entrance(model);
            // A State below 1 counts as failure: the request and response are written to the
            // server log, but the response is still returned, so callers must check State
            // themselves.
            if (result.State < 1)
            {
                Loger.WriteServerLog("[打印页面读取数据失败]" + "参数:" + model + ",返回结果:" + result, "BLLPrint.GetPrintInfo");
            }
            return result;
        }

        /// <summary>
        /// 获取单据打印页面数据_用新方法替换
        /// </summary>
        /// <returns></returns>
        public ResponsePacket GetPrintInfoByNewMethods(Dictionary<string,string> dic)
        {
            string actionUrl = AppUtil.BarCodeSoaUrl;
            // An isview entry equal to "3" switches the request to the print-report service URL;
            // any other value, or no isview key, keeps the bar-code URL.
            if (dic.ContainsKey("isview") && dic["isview"] == "3")
            {
                actionUrl = AppUtil.PrintReportSoaUrl;
            }

            // When the dictionary has a _ccd key, its value is passed through Security.Decode,
            // with a null value treated as an empty string; without the key chainid stays empty.
            string chainid = dic.ContainsKey("_ccd") ? new Security().Decode(dic["_ccd"] ?? "") : "";

            BelreMexERPServerCaller belremexServer = new BelreMexERPServerCaller(AppUtil.RentId, actionUrl);
            //构建请求对象,action为请求后台的方法名，如果请求多个参数，以;隔开，第一个参数为与后台约定的方法名
            RequestPacket model = new RequestPacket("PrintAction.GetPrintInfoByNewMethods");
            //分库标识
            model.ShardId = AppUtil.RentId;
            model.SetParameter("rentId", AppUtil.RentId);
	    // The decoded chain id is sent only when _c.ToInt of it is above zero; otherwise the
	    // session's AppUtil.ChainId is sent as chainId.
	    if (_c.ToInt(chainid) > 0) {
                model.SetParameter("chainId", chainid);
            }
            else {
            model.SetParameter("chainId", AppUtil.ChainId);
            }
            model.SetParameter("userId", AppUtil.ErpUserId);
            // Every dictionary entry is also forwarded unchanged, including isview and the raw
            // _ccd value, after the fixed rentId, chainId and userId parameters.
            foreach (var item in dic)
            {
                model.SetParameter(item.Key, item.Value);
            }
            
            // Unlike GetPrintInfo, a failed State is not logged here; the response is returned as
            // it comes back.
            ResponsePacket result = belremexServer.Entrance(model);
            return result;
        }

        /// <summary>
        /// 获取单据打印页面数据_用新方法替换(新加参数)
        /// </summary>
        /// <returns></returns>
        public ResponsePacket GetPrintInfoByNew(string moduleId, string action, string isview, string conditionId, string reportId)
        {
            string actionUrl = AppUtil.BarCodeSoaUrl;
            // The same URL rule as GetPrintInfoByNewMethods, but read from the isview argument:
            // only "3" selects the print-report service.
            if (isview=="3")
            {
                actionUrl = AppUtil.PrintReportSoaUrl;
            }

            BelreMexERPServerCaller belremexServer = new BelreMexERPServerCaller(AppUtil.RentId, actionUrl);
            //构建请求对象,action为请求后台的方法名，如果请求多个参数，以;隔开，第一个参数为与后台约定的方法名
            RequestPacket model = new RequestPacket("PrintAction.GetPrintInfoByNew");
            //分库标识
            model.ShardId = AppUtil.RentId;
            model.SetParameter("rentId", AppUtil.RentId);
            model.SetParameter("chainId", AppUtil.ChainId);
            model.SetParameter("moduleid", moduleId);
            model.SetParameter("action", action);
            model.SetParameter("isview", isview);
            // The argument names differ from the wire keys: conditionId travels as cid and
            // reportId as reportid.
            model.SetParameter("cid", conditionId);
            model.SetParameter("reportid", reportId);


            ResponsePacket result = belremexServer.Entrance(model);
            return result;
        }

        /// <summary>
        /// 获取打印页面
        /// </summary>
        /// <returns></returns>
        public ResponsePacket GetPrintStyle(string rdlcId)
        {
            BelreMexERPServerCaller belremexServer = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            //构建请求对象,action为请求后台的方法名，如果请求多个参数，以;隔开，第一个参数为与后台约定的方法名
            RequestPacket model = new RequestPacket("PrintAction.GetPrintStyleDetail");
            model.SetParameter("rdlc_id", rdlcId);
            model.SetParameter("chainid", AppUtil.ChainId);
            model.SetParameter("rentid", AppUtil.RentId);

            ResponsePacket result = belremexServer.Entrance(model);
            // A State below 1 is logged with the request and response, and the response is still
            // returned to the caller.
            if (result.State < 1)
            {
                Loger.WriteServerLog("[获取打印模板失败]" + "参数:" + model + ",返回结果:" + result, "BLLPrint.GetPrintStyle");
            }

            return result;
        }

        #endregion

        #region 共通服务

        /// <summary>
        /// 获取服务器日期的时间(包含时分秒、UTC格式)
        /// </summary>
        /// <returns></returns>
        public static string GetServerUtcDate()
        {
            // The local UTC clock, formatted as a 14-digit yyyyMMddHHmmss string, is the fallback
            // when the platform date cannot be read.
            string now = DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                
            try
            {
                DataCenterServerCaller client = new DataCenterServerCaller();
                RequestPacket request = new RequestPacket("AccountAction.GetPlatformDate");
                request.SetParameter("utc", "1");
                // Any exception from building or sending the request is caught and logged, and the
                // local fallback is returned.
                ResponsePacket response = client.Entrance(request);
                //响应结果
                if (response.State > 0)
                {
                    // Only a positive State replaces the fallback; the server's date string is
                    // returned as given, without checking its format.
                    now = response.GetStringItemValue("date");
                }
            }
            catch (Exception ex)
            {
                Loger.WriteServerLog("[获取系统日期异常]" + ex.Message, "BLLPrint.GetServerDate");
            }

            return now;
        }

        /// <summary>
        /// 更新单据打印信息
        /// </summary>
        /// <param name="billType"></param>
        /// <param name="billId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public ResponsePacket UpdatePrintQty(string billType, int billId, int userId, int isview)
        {
            BelreMexERPServerCaller belremexServer = new BelreMexERPServerCaller(AppUtil.RentId, AppUtil.BarCodeSoaUrl);
            RequestPacket model = new RequestPacket("PrintAction.UpdatePrintQty");
            // The user id comes from the argument rather than from AppUtil.ErpUserId, and billId
            // and isview are sent as integers.
            model.SetParameter("billId", billId);
            model.SetParameter("billType", billType);
            model.SetParameter("isview", isview);
            model.SetParameter("chainId", AppUtil.ChainId);
            model.SetParameter("rentId", AppUtil.RentId);
            model.SetParameter("userId", userId);
            ResponsePacket result = belremexServer.Entrance(model);
            // A State below 1 is logged, and the response is returned either way.
            if (result.State < 1)
            {
                Loger.WriteServerLog("修改打印次数失败,返回结果:" + result, "PrintAction.UpdatePrintQty");
            }
            return result;
        }

        /// <summary>
        /// 获取Mac设置
        /// </summary>
        /// <returns></returns>
        public DataTable GetMacForPrint()
        {
            try
            {
                DataCenterServerCaller client = new DataCenterServerCaller();
                RequestPacket request = new RequestPacket("CompanyAction.GetMacConfigInfoAll");
                request.SetParameter("rentid", AppUtil.RentId);
                request.SetParameter("chainid", AppUtil.ChainId);
                ResponsePacket response = client.Entrance(request);
                // The table is returned only when State is positive.
                if (response.State > 0)
                {
                    return response.GetDataTableItemValue("table");
                }
            }
            catch (Exception ex)
            {
                Loger.WriteServerLog("[查询打印mac设置]" + ex.Message, "BLLPrint.GetMacForPrint");
            }
            // A null result means a non-positive State or an exception, so callers must handle
            // null before using the table.
            return null;


        }

        #endregion
    }
}
