/*
 * Receives text messages from an ActiveMQ topic through Apache.NMS. The constructor connects to
 * the broker, sets the client id, starts the connection and opens one session. ListenTopic then
 * uses that session to attach a durable subscriber, whose listener hands each text message to the
 * callback. Messages that are not text messages are dropped. CloseConnection closes the broker
 * connection.
 */
using Apache.NMS;
using BelreMex.MQ.IThirdPartyMQ;
using BelreMex.MQ.IThirdPartyMQ.Model;

namespace BelreMex.MQ.ActiveMQ
{
    /// <summary>
    /// ActiveMQ 主题消费者（Apache.NMS）
    /// </summary>
    public class Consumer : IConsumer
    {
        private readonly string _clientId;
        private readonly string _topicName;
        private readonly ISession _session;

        /// <summary>Connects to the broker at host ("tcp://host:port") under clientId.</summary>
        public Consumer(string host, string user, string password, string clientId, string topicName)
        {
            _clientId = clientId;
            _topicName = topicName;
            IConnectionFactory factory = new Apache.NMS.ActiveMQ.ConnectionFactory(host);
            Connection = factory.CreateConnection(user, password);
            // The client id is set before Start because durable subscriptions are bound to it.
            Connection.ClientId = clientId;
            Connection.Start();
            _session = Connection.CreateSession();
        }

        /// <summary>The broker connection (an Apache.NMS.ActiveMQ.Connection).</summary>
        public IConnection Connection { get; private set; }

        public bool IsStart => Connection != null && Connection.IsStarted;

        /// <summary>Durable subscription to the topic, named after the client id.</summary>
        public void ListenTopic(string selector, ReceiveSignRequired callback)
        {
            ITopic topic = _session.GetTopic(_topicName);
            // The subscription is named after the client id. The selector filters messages, and
            // false means messages published on this connection are still delivered.
            IMessageConsumer consumer = _session.CreateDurableConsumer(topic, _clientId, selector, false);
            consumer.Listener += message =>
            {
                ITextMessage text = message as ITextMessage;
                if (text != null)
                    callback(new QueueMessage { Msg = text.Text });
            };
        }

        public void CloseConnection()
        {
            Connection.Close();
        }
    }
}
