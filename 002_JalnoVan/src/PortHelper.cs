using System.Net;
using System.Net.NetworkInformation;

namespace JalnoVan
{
    public class PortHelper
    {
        public bool portInUse(int port, PortType type)
        {
            bool inUse = false;

            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = null;
            if (type == PortType.TCP)
            {
                ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
            }
            else
            {
                ipEndPoints = ipGlobalProperties.GetActiveUdpListeners();
            }
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            ipEndPoints = null;
            ipGlobalProperties = null;
            return inUse;
        }
    }
}
