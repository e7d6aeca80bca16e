/*
 * Defines a service caller (endpoint name, URL and shard id) whose Entrance turns a request packet
 * into a response packet.
 */
using Zenberex.BelreMex.Contract.Data;

namespace BelreMex.Service.Utils
{
    /// <summary>
    /// 服务调用
    /// </summary>
    public interface ICaller
    {
        string EndPointName { get; set; }
        string ServiceUrl { get; set; }
        int RentId { get; set; }
        ResponsePacket Entrance(RequestPacket request);
    }

    public enum CallerType
    {
        Ep,
        Community
    }
}
