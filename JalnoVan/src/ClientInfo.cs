/*
 * Pairs a name with a Fleck WebSocket connection through two plain get/set properties, with no
 * validation.
 */
using Fleck;

namespace JalnoVan
{
    public class ClientInfo
    {
        public ClientInfo()
        {

        }
        private string _name;
        public string Name { get => _name; set => _name = value; }
        private IWebSocketConnection _ISocket;
        public IWebSocketConnection ISocket { get => _ISocket; set => _ISocket = value; }
    }
}
