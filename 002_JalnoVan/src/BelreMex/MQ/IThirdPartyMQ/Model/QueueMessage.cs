// The maker's MQ wrapper (BelreMex.MQ), written from its callers: a received message.
namespace BelreMex.MQ.IThirdPartyMQ.Model
{
    public class QueueMessage
    {
        /// <summary>The message text.</summary>
        public string Msg { get; set; }
    }
}
