// Stand-in for Fleck's WebSocketServer: accepts WebSocket connections on any path at the location's
// host and port, using websocket-sharp's own HttpListener.
using System;
using System.Reflection;
using System.Threading;
using WebSocketSharp;
using WebSocketSharp.Net;

namespace Fleck
{
    /// <summary>Holds the listener socket options the project sets.</summary>
    public class ListenerSocket
    {
        /// <summary>
        /// In this stub NoDelay is only stored and never reaches a socket, whereas in Fleck the
        /// listener socket passes it on to the underlying Socket.NoDelay.
        /// </summary>
        public bool NoDelay { get; set; }
    }

    public class WebSocketServer : IDisposable
    {
        private readonly string _prefix;
        private HttpListener _listener;
        private Action<IWebSocketConnection> _config;
        private volatile bool _disposed;

        public bool RestartAfterListenError { get; set; }
        public ListenerSocket ListenerSocket { get; } = new ListenerSocket();

        /// <summary>supportDualStack is accepted and ignored: the listener takes the location's host as given.</summary>
        public WebSocketServer(string location, bool supportDualStack)
        {
            var uri = new Uri(location);
            var host = uri.Host == "0.0.0.0" || uri.Host == "[::]" ? "+" : uri.Host;
            _prefix = (uri.Scheme == "wss" ? "https" : "http") + "://" + host + ":" + uri.Port + "/";
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            _config = config;
            Listen();
            new Thread(AcceptLoop) { IsBackground = true, Name = "Fleck accept" }.Start();
        }

        private void Listen()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
        }

        private void AcceptLoop()
        {
            while (!_disposed)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    if (_disposed || !RestartAfterListenError) return;
                    try { _listener.Abort(); } catch { }
                    Thread.Sleep(1000);
                    try { Listen(); } catch { }
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                if (!ctx.Request.IsWebSocketRequest)
                {
                    ctx.Response.StatusCode = 400;
                    ctx.Response.Close();
                    return;
                }
                var info = new WebSocketConnectionInfo { Path = ctx.Request.RawUrl };
                foreach (Cookie c in ctx.Request.Cookies)
                    info.Cookies[c.Name] = c.Value;
                var wsctx = ctx.AcceptWebSocket(null);
                // Like Fleck, offer no extensions: websocket-sharp's permessage-deflate replies reach
                // browser clients as empty messages. Its switch for that is internal in 1.0.1.
                typeof(WebSocket).GetProperty("IgnoreExtensions", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.SetValue(wsctx.WebSocket, true);
                var conn = new WebSocketConnection(wsctx.WebSocket, info);
                _config(conn);
                conn.Accept();
            }
            catch (Exception)
            {
                try { ctx.Response.Abort(); } catch { }
            }
        }

        public void Dispose()
        {
            _disposed = true;
            try { _listener?.Stop(); } catch { }
        }
    }
}
