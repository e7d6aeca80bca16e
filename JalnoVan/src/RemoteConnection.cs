/*
 * Wraps one ActiveMQ topic subscription for a print account and rebuilds it on demand or when the
 * broker connection reports an error. The constructor connects at once through CreateConn, which
 * creates a Consumer with a fresh client id, subscribes OnReceive and hooks the NMS exception
 * listener; each creation increments RestCount. Received text is logged and forwarded to
 * OnReceivAction with the connection itself as sender. RestConn closes the current consumer and
 * creates a new one under _connLock.
 */
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using BelreMex.MQ.ActiveMQ;
using BelreMex.MQ.IThirdPartyMQ;
using BelreMex.MQ.IThirdPartyMQ.Model;
using System;
using XFrame.Data;
using XFrame.Util;

namespace JalnoVan
{
    /// <summary>
    /// 打印服务器连接对象
    /// </summary>
    public class RemoteConnection
    {
        public delegate void ReceivDelegate(RemoteConnection sender, string datas);

        #region ReceivAction
        /// <summary>
        /// A public delegate field rather than an event: assigning it with = replaces every handler
        /// added earlier, and outside code can invoke it.
        /// </summary>
        public ReceivDelegate OnReceivAction;
        #endregion

        #region 私有变量
        private string _queueName;
        private string _clientId;
        private string _host;
        private string _userName;
        private string _passWord;
        private readonly object _connLock = new object();//异常重连与手动重连不同时进行
        #endregion

        #region 公共属性
        /// <summary>
        /// 订阅头--指打印主机的打印账号
        /// </summary>
        public string QueueName
        {
            get { return _queueName; }
            set { _queueName = value; }
        }

        /// <summary>
        /// 订阅客户端
        /// </summary>
        public string ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        /// <summary>
        /// 服务器
        /// </summary>
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        /// <summary>
        /// 账号
        /// </summary>
        private string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// 密码
        /// </summary>
        private string PassWord
        {
            get { return _passWord; }
            set { _passWord = value; }
        }

        /// <summary>
        /// MQ连接
        /// </summary>
        public IConsumer Conn { get; set; }

        /// <summary>
        /// 消息通道是否连接
        /// </summary>
        public bool IsStart
        {
            get
            {
                if (Conn == null)
                {
                    return false;
                }
                return Conn.IsStart;
            }
        }

        /// <summary>
        /// 连接次数
        /// </summary>
        public int RestCount { get; set; } = 0;
        #endregion

        #region 构造函数
        private RemoteConnection() { }

        public RemoteConnection(string queueName, string hostUrl, string userName, string pwd)
        {
            this.QueueName = queueName;
            this.Host = hostUrl;
            this.UserName = userName;
            this.PassWord = pwd;

            // The connection is made inside the constructor, so a broker failure surfaces as a
            // constructor exception.
            this.CreateConn();
        }
        #endregion

        #region CreateConn
        private void CreateConn()
        {
            // A fresh id is taken on every creation, so after a reconnect ClientId differs from
            // the one first logged.
            this.ClientId = "c" + StringUtil.GetGuidHashCode();
            Conn = new Consumer(Host, UserName, PassWord, ClientId, QueueName);
            Conn.ListenTopic("", new ReceiveSignRequired(OnReceive));

            //连接异常事件监听
            ((Conn as Consumer).Connection as Apache.NMS.ActiveMQ.Connection).ExceptionListener += new ExceptionListener(RemotePrinter_ExceptionListener);
            // Counts creations, not failures: 1 after construction, 2 after the first reconnect.
            RestCount += 1;
        }

        /// <summary>
        /// Invoked by NMS when the broker connection fails; the reconnect finishes before the debug
        /// line is written.
        /// </summary>
        private void RemotePrinter_ExceptionListener(Exception exception)
        {
            //连接关闭重连
            this.RestConn();
            JLogger.Current.Debug("[" + QueueName + "]远程主机打印监听连接因异常关闭后重新连接");
        }
        #endregion

        #region RestConn
        /// <summary>
        /// 重连
        /// </summary>
        public void RestConn()
        {
            lock (_connLock)
            {
                if (Conn != null)
                {
                    //执行关闭操作
                    Conn.CloseConnection();
                }
                // The new consumer gets its own exception listener in CreateConn, so later
                // failures trigger another reconnect.
                this.CreateConn();
            }
        }
        #endregion

        #region ListenReceive
        private bool OnReceive(QueueMessage queueMsg)
        {
            string jsonDatas = queueMsg.Msg;
            JLogger.Current.Debug("[" + QueueName + "]远程主机打印接收-->" + queueMsg.Msg);
            // Only subscribed handlers see the text; the message is logged and true is returned
            // either way.
            if (OnReceivAction != null)
            {
                this.OnReceivAction(this, jsonDatas);
            }
            return true;
        }
        #endregion
    }
}
