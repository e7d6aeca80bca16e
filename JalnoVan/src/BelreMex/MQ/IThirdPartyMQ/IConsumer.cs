namespace BelreMex.MQ.IThirdPartyMQ
{
    /// <summary>Handles one received message.</summary>
    public delegate bool ReceiveSignRequired(Model.QueueMessage message);

    /// <summary>
    /// 消息队列主题监听
    /// </summary>
    public interface IConsumer
    {
        /// <summary>True while the connection to the broker is up.</summary>
        bool IsStart { get; }

        /// <summary>Subscribes to the topic; each message goes to the callback.</summary>
        void ListenTopic(string selector, ReceiveSignRequired callback);

        void CloseConnection();
    }
}
