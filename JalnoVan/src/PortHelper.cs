/*
 * Checks whether a local port already has an active TCP or UDP listener by scanning the system's
 * listener table; any PortType other than TCP is checked against UDP.
 */
using System;
using System.Linq;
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
                // Mono 把所有 TCP 连接（含 TIME_WAIT）的本地端点都算作监听，没有远端的才是监听
                if (Type.GetType("Mono.Runtime") != null)
                {
                    ipEndPoints = ipGlobalProperties.GetActiveTcpConnections().Where(c => c.RemoteEndPoint.Port == 0).Select(c => c.LocalEndPoint).ToArray();
                }
            }
            else
            {
                ipEndPoints = ipGlobalProperties.GetActiveUdpListeners();
            }
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                // Only the port number is compared, so a listener on any local address, IPv4 or
                // IPv6, counts as in use.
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
