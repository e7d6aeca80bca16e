/*
 * Subscribes to an ActiveMQ topic for payment notices and turns each notice into a display text
 * and a spoken text for OnReceiveEvent. Listen reads the broker settings and the reminder filters
 * from a JSON request, stores the filters in fields, and starts one Consumer whose handler is
 * OnReceive. OnReceive reads those fields for every message, so the values from the latest Listen
 * call govern filtering. StopListen ends the subscription.
 */
using Client.BELROBEX.Cmd;
using Newtonsoft.Json.Linq;
using BelreMex.MQ.ActiveMQ;
using BelreMex.MQ.IThirdPartyMQ;
using BelreMex.MQ.IThirdPartyMQ.Model;
using System;
using XFrame.Data;
using XFrame.Util;

namespace JalnoVan
{
    public class PaymentNotification
    {
        /// <summary>
        /// True after a successful Listen; it stops a second consumer from being created.
        /// </summary>
        public bool _isConn = false;

        #region 事件
        /// <summary>
        /// 语音通知事件
        /// </summary>
        public event Action<string> OnReceiveEvent;
        #endregion

        #region 监听请求消息
        /// <summary>
        /// 监听请求消息
        /// </summary>
        public string Listen(string jsonDatas)
        {
            string result = "";
            try
            {
                // Once a listener has started, later calls return this message without parsing
                // jsonDatas, so new settings are ignored.
                if (_isConn)
                    return "远程主机打印已连接";

                JObject jobj = JObject.Parse(jsonDatas);
                int r = _c.ToInt(Coder.Decrypt(jobj.Value<string>("r")));
                string mac = new MacHelper().GetFirstMacAddress();
                string clientName = _c.IfNull(jobj.Value<string>("topic_name"));

                string clientReceiveName = _c.IfNull(jobj.Value<string>("clinet_id"));
                string host = _c.IfNull(jobj.Value<string>("host"));
                string user = _c.IfNull(jobj.Value<string>("user_name"));
                string pwd = _c.IfNull(jobj.Value<string>("password"));

                // These fields are overwritten before the host check, so a call rejected for a
                // missing host still changes the filters OnReceive applies.
                remindType= _c.IfNull(jobj.Value<string>("remind_type"));
                remindTypeValue = _c.IfNull(jobj.Value<string>("remind_type_value"));
                userId = _c.IfNull(jobj.Value<string>("userid"));
                systemUserId = _c.IfNull(jobj.Value<string>("system_userid"));
                speechDomain= _c.IfNull(jobj.Value<string>("speech_domain"));
                voiceAccountRemind= _c.IfNull(jobj.Value<string>("voice_account_remind"));
                isShowAmtCollectionSucceedMsg= _c.IfNull(jobj.Value<string>("is_show_amt_collection_succeed_msg"));

                if (String.IsNullOrEmpty(host))
                {
                    return "服务器地址不存在";
                }
                // The consumer goes into con so StopListen can close it; ListenTopic routes each
                // topic message to OnReceive.
                con = new Consumer(host,user,pwd, clientReceiveName, clientName);
                con.ListenTopic("", new ReceiveSignRequired(this.OnReceive));

                // Set only after ListenTopic returns; a throw from parsing or connecting ends in
                // the catch, which sets it false.
                this._isConn = true;

                result = clientName;
            }
            catch (Exception exp)
            {
                this._isConn = false;
                JLogger.Current.Error(exp);
                return "-->远程主机打印监听启动失败";
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Reminder and speech settings written by Listen and read by OnReceive for each message.
        /// </summary>
        private string remindType = string.Empty;
        private string remindTypeValue = string.Empty;
        private string userId = string.Empty;
        private string systemUserId = string.Empty;
        private string isShowAmtCollectionSucceedMsg = string.Empty;
        private string speechDomain = string.Empty;
        private string voiceAccountRemind = string.Empty;
        /// <summary>
        /// Active consumer, or null before Listen and after StopListen.
        /// </summary>
        private IConsumer con = null;
        #region 收到打印信息
        /// <summary>
        /// Returns true on every path, including filtered messages and parse errors, which are only
        /// logged.
        /// </summary>
        protected bool OnReceive(QueueMessage queueMsg)
        {
            try
            {
                string jsonDatas=queueMsg.Msg ;
                if (!String.IsNullOrEmpty(jsonDatas))
                {
                    JObject jobj = JObject.Parse(jsonDatas);
                    if (!_v.IsNull(jobj))
                    {
                        string preOnChain = string.Empty;
                        string titles = string.Empty;
                        string customer = string.Empty;
                        string docType = string.Empty;
                        string from = string.Empty;
                        string state = string.Empty;
                        string title2 = string.Empty;
                        string money_total_str = string.Empty;
                        string salesman = string.Empty;

                        string doc_docno = string.Empty;

                        // Each field is read only when its key passes the guard; the salesman key
                        // fills from, which the reminder filters compare with userId.
                        if (!_v.IsNull(jobj["doc_type"]))
                            docType = _c.ToString(jobj["doc_type"]);

                        if (!_v.IsNull(jobj["doc_docno"]))
                            doc_docno = _c.ToString(jobj["doc_docno"]);
                        if (!_v.IsNull(jobj["flag"]))
                            state = _c.ToString(jobj["flag"]);
                        if (!_v.IsNull(jobj["salesman"]))
                            from = _c.ToString(jobj["salesman"]);
                        if (!_v.IsNull(jobj["cust_name"]))
                            customer = _c.ToString(jobj["cust_name"]);
                        if (!_v.IsNull(jobj["money"]))
                            money_total_str = _c.ToString(jobj["money"]);

                        //上传--网上订单
                        if (!string.IsNullOrEmpty(remindType) && string.Equals(docType, "SQ"))
                        {
                            //指定收银员收款
                            if (remindType == "1")
                            {
                                // Reminder type 1 applies only to "SQ" orders: the notice is
                                // dropped unless userId occurs inside remindTypeValue, or the user
                                // is the system user and flag is "1". IndexOf is a substring test,
                                // so userId "12" matches "5,123", and an empty userId always
                                // matches. E.g. remindTypeValue "5,8", userId "7", systemUserId
                                // "3" drops the notice.
                                if (remindTypeValue.IndexOf(userId) == -1 && (systemUserId != userId || state != "1"))
                                {
                                    return true;
                                }
                            }
                            //只通知该订单负责人
                            if (remindType == "2")
                            {
                                // Reminder type 2: the notice is dropped unless the current user
                                // is the order's salesman, or is the system user and flag is "2".
                                if (userId != from && (systemUserId != userId || state != "2"))
                                {
                                    return true;
                                }
                            }
                        }

                        if (!_v.IsNull(jobj["chain_name"]))
                            preOnChain = _c.ToString(jobj["chain_name"]);

                        //是否播报收款姓名
                        if (voiceAccountRemind == "1")
                        {
                            // With voice_account_remind "1", the spoken text starts with the
                            // customer plus "在" and then the chain name, e.g. "A在B" before the
                            // document label.
                            if (!string.IsNullOrEmpty(customer))
                            {
                                titles = customer + "在";
                            }
                            if (!string.IsNullOrEmpty(preOnChain))
                            {
                                titles += preOnChain;
                            }
                        }

                        //客户订单
                        if (!string.IsNullOrEmpty(docType))
                        {
                            // Known codes append the same label, with a leading space, to both
                            // texts; an unknown code adds no label, but its document number is
                            // still appended below.
                            if (docType == "SS")
                            {
                                titles += " 销售单";
                                title2 += " 销售单";
                            }
                            else if (docType == "DP")
                            {
                                titles += " 配送单";
                                title2 += " 配送单";
                            }
                            else if (docType == "AP")
                            {
                                titles += " 收款码牌";
                                title2 += " 收款码牌";
                            }
                            else if (docType == "SQ")
                            {
                                titles += " 网上订单";
                                title2 += " 网上订单";
                            }
                            else if (docType == "SL")
                            {
                                titles += " 调拨出库单";
                                title2 += " 调拨出库单";
                            }
                            else if (docType == "DN")
                            {
                                titles += " 对账单";
                                title2 += " 对账单";
                            }
                            else if (docType == "AF")
                            {
                                titles += " 催收单";
                                title2 += " 催收单";
                            }
                            else if (docType == "SO")
                            {
                                titles += " 手推车";
                                title2 += " 手推车";
                            }
                            // AP notices carry no document number in either text.
                            if (!string.IsNullOrEmpty(doc_docno) && docType != "AP")
                            {
                                string orderNo = StringUtil.StringTruncat(doc_docno, doc_docno.Length - 4, string.Empty);
                                for (int i = 0; i < orderNo.Length; i++)
                                {
                                    // The spoken text gets each character followed by a comma,
                                    // e.g. "1234" becomes "1,2,3,4,", while title2 gets the
                                    // characters unbroken.
                                    titles += orderNo[i] + ",";
                                }
                                title2 += orderNo;
                            }

                        }
                        titles += "支付成功。";
                        // When money is exactly "已到账" the spoken text omits the amount; otherwise
                        // the amount is appended even when empty.
                        if (money_total_str != "已到账")
                        {
                            titles += "到账金额" + money_total_str;
                        }
                        title2 += " " + money_total_str;
                        // Display layout: chain name, blank line, document label with number and
                        // money, blank line, then the customer line; the salesman part appears
                        // only when salesman is non-empty.
                        string Message = preOnChain + Environment.NewLine + Environment.NewLine + title2 + Environment.NewLine + Environment.NewLine + " 客户：" + customer + (!string.IsNullOrEmpty(salesman) ? Environment.NewLine + Environment.NewLine + salesman : string.Empty);
                        // Subscribers receive three parts joined by "&_&": the display text, the
                        // spoken text, then the speech_domain value from Listen.
                        if (OnReceiveEvent != null)
                            OnReceiveEvent(Message + "&_&" + titles + "&_&" + speechDomain);
                    }
                }
            }
            catch (Exception exp)
            {
                JLogger.Current.Error(exp);
            }
            return true;
        }
        #endregion

        #region StopListen
        /// <summary>
        /// StopListen
        /// </summary>
        public void StopListen()
        {//停止监听
            // A second call finds con null and does nothing.
            if (!_v.IsNull(con))
            {
                con.CloseConnection();
                con = null;

            }
        }
        #endregion
    }
}
