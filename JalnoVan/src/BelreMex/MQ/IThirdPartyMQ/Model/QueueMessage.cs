namespace BelreMex.MQ.IThirdPartyMQ.Model
{
    /// <summary>
    /// 收到的消息
    /// </summary>
    public class QueueMessage
    {
        /// <summary>The message text.</summary>
        public string Msg { get; set; }
    }
}
