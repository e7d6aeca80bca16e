// Stand-in for Fleck's IWebSocketConnection and IWebSocketConnectionInfo: the members the project calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<Exception> OnError { get; set; }
        Action<string> OnMessage { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        Task Send(string message);
        void Close();
    }

    public interface IWebSocketConnectionInfo
    {
        /// <summary>Request target with its query, e.g. "/?isphone=1".</summary>
        string Path { get; }
        IDictionary<string, string> Cookies { get; }
    }
}
