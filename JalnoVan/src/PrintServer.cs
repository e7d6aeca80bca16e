/*
 * Runs a Fleck WebSocket server on port 16660 on all IPv4 interfaces and keeps the open
 * connections in a list. Start installs per-connection handlers that add and remove sockets under
 * a lock on that list, pass incoming text to OnReceive asynchronously, and report through OnLog.
 * SendMsg, View and Close lock the same list while iterating it, since the handlers change it from
 * Fleck's threads.
 */
using Fleck;
using System;
using System.Collections.Generic;
using System.Linq;
using XFrame.Data;
using XFrame.Json;

namespace JalnoVan
{
    public delegate void DelegateNotify(IWebSocketConnection socket, string message);
    public delegate void DelegateLog(string str);
    public class PrintServer
    {
        public event DelegateNotify OnReceive = null;
        public event DelegateLog OnLog = null;
        WebSocketServer server = null;
        private List<IWebSocketConnection> _sockets;
        /// <summary>
        /// True after any connection opens; the close handler resets it to whether other
        /// connections remain.
        /// </summary>
        private bool openState = false;
        public PrintServer()
        {
            server = new WebSocketServer("ws://0.0.0.0:16660", false);
            server.RestartAfterListenError = true;
            server.ListenerSocket.NoDelay = true;
            _sockets = new List<IWebSocketConnection>();
            this.OpenState = false;
        }
        public bool OpenState
        {
            get { return openState; }
            set { openState = value; }
        }
        public List<IWebSocketConnection> Sockets
        {
            get { return _sockets; }
            set { _sockets = value; }
        }
        public void Start()
        {
            // This configuration lambda runs once for each accepted client, giving every
            // connection its own set of handlers.
            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    this.OpenState = true;
                    lock (_sockets) this.Sockets.Add(socket);
                    Log("连接成功！当前连接数：" + _sockets.Count);
                };
                socket.OnClose = () =>
                {
                    lock (_sockets)
                    {
                        this.Sockets.Remove(socket);
                        this.OpenState = this.Sockets.Count > 0;//还有其他连接时仍为已连接
                    }
                    Log("连接已关闭！");
                };
                socket.OnError = (ex) =>
                {
                    // OnError removes the socket without changing OpenState; List.Remove on an
                    // already removed socket only returns false, so a second removal leaves the
                    // list unchanged.
                    socket.Close();
                    lock (_sockets) this.Sockets.Remove(socket);
                    Log("服务异常！" + ex.Message);
                    XFrame.Data.JLogger.Current.Error(ex.Message, ex);
                };
                socket.OnMessage = message =>
                {
                    // BeginInvoke runs the handler on a thread-pool thread so Fleck's receive path
                    // is not held up; it needs OnReceive to have a single subscriber, as more than
                    // one makes it throw.
                    OnReceive?.BeginInvoke(socket, message, null, null);
                };

            });
        }
        public void View()
        {
            this.Log("当前连接数：" + this.Sockets.Count);
            if (this.Sockets == null || this.Sockets.Count == 0) return;
            try
            {
                lock (_sockets)
                {
                    for (int i = 0; i < this.Sockets.Count; i++)
                    {
                        // Logs each connection's index and its cookies serialized as JSON.
                        this.Log(i + "：" + XFrame.Json.JsonUtil.ObjectToJson(this.Sockets[i].ConnectionInfo.Cookies));
                    }
                }
            }
            catch (Exception exp)
            {
                Log(exp.Message);
            }
        }
        public void Close()
        {
            if (this.Sockets == null || this.Sockets.Count == 0) return;
            lock (_sockets)
            {
                for (int i = 0; i < this.Sockets.Count; i++)
                {
                    // The list itself is not changed here; removal is left to the OnClose and
                    // OnError handlers.
                    this.Sockets[i].Close();
                }
            }
        }
        public void SendMsg(string data)
        {
            this.Log("当前连接数：" + this.Sockets.Count);
            if (this.Sockets == null || this.Sockets.Count == 0) return;
            lock (_sockets)//连接在服务线程上增删，遍历时锁住
            {
                foreach (var socket in this.Sockets)
                {
                    // Only the first connection whose path contains "isphone", e.g. "/?isphone=1",
                    // receives data; all others get nothing.
                    if (socket.ConnectionInfo.Path.Contains("isphone"))
                    {
                        socket.Send(data);
                        break;
                    }
                }
            }
        }
        private void Log(string msg)
        {
            OnLog?.Invoke(msg);
        }
    }
}
