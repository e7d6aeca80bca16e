// Stand-in for Fleck's WebSocketConnection: wraps a server-side websocket-sharp WebSocket.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WebSocketSharp;

namespace Fleck
{
    internal class WebSocketConnectionInfo : IWebSocketConnectionInfo
    {
        public string Path { get; set; }
        public IDictionary<string, string> Cookies { get; } = new Dictionary<string, string>();
    }

    internal class WebSocketConnection : IWebSocketConnection
    {
        private readonly WebSocket _ws;

        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<Exception> OnError { get; set; } = e => { };
        public Action<string> OnMessage { get; set; } = m => { };
        public IWebSocketConnectionInfo ConnectionInfo { get; }

        internal WebSocketConnection(WebSocket ws, WebSocketConnectionInfo info)
        {
            _ws = ws;
            ConnectionInfo = info;
            ws.OnOpen += (s, e) => OnOpen();
            // Binary frames are dropped here; Fleck would pass them to OnBinary, which this stub
            // lacks.
            ws.OnMessage += (s, e) => { if (e.IsText) OnMessage(e.Data); };
            ws.OnError += (s, e) => OnError(e.Exception ?? new Exception(e.Message));
            ws.OnClose += (s, e) => OnClose();
        }

        public Task Send(string message)
        {
            if (_ws.ReadyState != WebSocketState.Open)
                return Task.CompletedTask;
            try
            {
                _ws.Send(message);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        public void Close()
        {
            if (_ws.ReadyState == WebSocketState.Open || _ws.ReadyState == WebSocketState.Connecting)
                _ws.CloseAsync();
        }

        internal void Accept() => _ws.Accept();
    }
}
