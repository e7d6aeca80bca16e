/*
 * Keeps one ActiveMQ print subscription per print account in the static cons dictionary and prints
 * each received job. PrintListen builds a key from the r value and this machine's first MAC,
 * optionally checks the MAC against an allowed list, and creates or replaces a RemoteConnection
 * whose messages come to OnReceive. OnReceive hands each job to a task, and a one-slot semaphore
 * lets only one job print at a time on the shared Printer. Status and results go out through
 * OnReceiveEvent.
 */
using Client.BELROBEX.Cmd;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using XFrame.Data;
using XFrame.Util;

namespace JalnoVan
{
    /// <summary>
    /// 监听远程订阅
    /// </summary>
    public class RemotePrinter
    {
        /// <summary>
        /// Guards cons in PrintListen, ShowConnections and RestConn across every instance, since
        /// both are static.
        /// </summary>
        private static readonly object LockObj = new object();

        /// <summary>
        /// 信号量
        /// </summary>
        private static Semaphore _printSemaphore = new Semaphore(1, 100);

        #region 事件
        public event Action<string> OnReceiveEvent;
        #endregion

        #region 监听请求消息
        /// <summary>
        /// 监听请求消息
        /// </summary>
        public string PrintListen(string jsonDatas)
        {
            string result = "";
            try
            {
                JObject jobj = JObject.Parse(jsonDatas);
                int r = _c.ToInt(Coder.Decrypt(jobj.Value<string>("r")));
                string mac = new MacHelper().GetFirstMacAddress();
                // Key example: r 7 gives "print_7_" followed by the MAC text; the same account on
                // the same machine always maps to one entry.
                string clientName = "print_" + r + "_" + mac;
                lock (LockObj)
                {
                    // A live connection is left alone; a dead one is closed here and replaced
                    // below under the same key.
                    if (cons.ContainsKey(clientName) && cons[clientName].IsStart)
                    {
                        return "远程主机打印已连接，不需要重连->" + clientName;
                    }
                    else if (cons.ContainsKey(clientName) && !cons[clientName].IsStart)
                    {
                        JLogger.Current.Debug("远程主机打印服务器连接已断开！->" + clientName);
                        cons[clientName].Conn.CloseConnection();//关闭已断开的旧连接，再建新连接
                    }

                    string host = _c.IfNull(jobj.Value<string>("h"));
                    string user = _c.IfNull(jobj.Value<string>("u"));
                    string pwd = _c.IfNull(jobj.Value<string>("p"));
                    string macs = _c.IfNull(jobj.Value<string>("macs"));

                    if (String.IsNullOrEmpty(host))
                    {
                        return "服务器地址不存在";
                    }

                    if (!string.IsNullOrEmpty(macs))
                    {
                        // When macs is non-empty, the upper-cased MAC must occur in it as a
                        // substring, so macs must list addresses in upper case; an empty macs lets
                        // any machine connect.
                        if (macs.IndexOf(mac.ToUpper()) >= 0)
                        {
                            //打印主机
                        }
                        else
                        {
                            return "此MAC地址不是打印主机->" + mac;
                        }
                    }

                    RemoteConnection connection = new RemoteConnection(clientName, host, user, pwd);
                    connection.OnReceivAction += new RemoteConnection.ReceivDelegate(OnReceive);
                    // The indexer adds the entry or overwrites the dead one; RemoteConnection has
                    // already connected in its constructor by this point.
                    cons[clientName] = connection;
                    JLogger.Current.Debug("远程主机打印发起服务器连接！->" + clientName + ",clientId:" + connection.ClientId);
                }
                result = "远程主机打印连接创建成功->" + clientName;
            }
            catch (Exception exp)
            {
                JLogger.Current.Error("RemotePrinter.PrintListen", exp);
                return "-->远程主机打印监听启动失败";
            }
            return result;
        }
        #endregion

        #region ListenOnReceive
        protected void OnReceive(RemoteConnection sender, string datas)
        {
            ShowMessage("[" + sender.QueueName + "]远程主机接收-->" + datas);

            // The semaphore starts with one free slot, so jobs wait on their own long-running
            // tasks but print one at a time; the maximum of 100 only bounds Release.
            Task.Factory.StartNew(() =>
            {
                //限制同时处理的请求数
                _printSemaphore.WaitOne();
                try
                {
                    string result = _printer.ClientInfo(datas, "", 0);
                    if (OnReceiveEvent != null)
                    {//防止造成阻塞，应该放在println后面的线程中
                        // Raised after printing finishes, with the connection state read at that
                        // moment.
                        OnReceiveEvent(datas + " status:" + sender.Conn.IsStart + ",clientid" + sender.ClientId);
                    }
                }
                catch (Exception exp)
                {
                    JLogger.Current.Error("MQ打印任务执行失败", exp);
                    ShowMessage("[" + sender.QueueName + "]打印失败:" + exp.Message);
                }
                finally
                {
                    // Released in finally so a failing job does not block later ones.
                    _printSemaphore.Release();
                }
            }, TaskCreationOptions.LongRunning);
        }
        #endregion

        #region 远程主机断线重连
        #region RestPrinter
        private static Printer _printer = new Printer();
        #endregion
        #region cons
        /// <summary>
        /// Shared by all instances; the first constructor creates it.
        /// </summary>
        public static Dictionary<string, RemoteConnection> cons;
        #endregion
        public RemotePrinter()
        {
            #region 消息连接
            if (cons == null)
            {
                cons = new Dictionary<string, RemoteConnection>();
            }
            #endregion
        }
        /// <summary>
        /// 数据显示
        /// </summary>
        public void ShowConnections()
        {
            if (cons == null || cons.Count == 0)
            {
                ShowMessage("未建立任何远程监听连接~~~");
            }
            else
            {
                lock (LockObj)
                {
                    foreach (string key in cons.Keys)
                    {
                        RemoteConnection connection = cons[key];
                        ShowMessage(
                            String.Format("订阅头:{0},状态:{1},连接次数:{2},主机:{3},ClientId:{4}",
                            key, connection.IsStart ? "正常" : "异常", connection.RestCount, connection.Host, connection.ClientId)
                            );
                    }
                }
            }
        }

        public void RestConn()
        {
            try
            {
                if (cons == null || cons.Count == 0)
                {
                    ShowMessage("未建立任何远程监听连接~~~");
                    return;

                }
                lock (LockObj)
                {
                    foreach (string key in cons.Keys)
                    {
                        RemoteConnection connection = cons[key];

                        // Every connection is rebuilt while LockObj is held, so PrintListen waits
                        // until all reconnects finish.
                        connection.RestConn();

                        ShowMessage(
                            String.Format("订阅头:{0},状态:{1},连接次数:{2},主机:{3},ClientId:{4}",
                            key, connection.IsStart ? "正常" : "异常", connection.RestCount, connection.Host, connection.ClientId)
                            );
                    }
                }
            }
            catch (Exception exp)
            {
                JLogger.Current.Error("RemotePrinter.RestConn", exp);
            }
        }
        #endregion

        /// <summary>
        /// Status text shares OnReceiveEvent with print results, so subscribers get both kinds of
        /// message.
        /// </summary>
        private void ShowMessage(string msg)
        {
            if (OnReceiveEvent != null)
            {
                OnReceiveEvent(msg);
            }
        }

        /// <summary>
        /// Call only when no more jobs will arrive: tasks started by OnReceive use _printSemaphore
        /// without checking for null.
        /// </summary>
        public static void Cleanup()
        {
            if (_printSemaphore != null)
            {
                _printSemaphore.Dispose();
                _printSemaphore = null;
            }
        }
    }
}
