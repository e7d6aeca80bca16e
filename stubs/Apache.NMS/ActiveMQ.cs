// Stand-in for Apache.NMS.ActiveMQ: a small client that speaks STOMP 1.1 over TCP to an ActiveMQ broker.
// The broker URI "tcp://host:port" names the broker's STOMP port; topics are "/topic/NAME".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory : IConnectionFactory
    {
        private readonly Uri _brokerUri;

        public ConnectionFactory(string brokerUri)
        {
            _brokerUri = new Uri(brokerUri);
        }

        /// <summary>
        /// Nothing touches the network before Start here; the real ActiveMQ client already opens
        /// its TCP transport in CreateConnection, so a broker that is down fails there rather than
        /// at Start.
        /// </summary>
        public IConnection CreateConnection(string userName, string password)
        {
            return new Connection(_brokerUri, userName, password);
        }
    }

    public class Connection : IConnection
    {
        private readonly Uri _uri;
        private readonly string _user;
        private readonly string _password;
        private TcpClient _client;
        private Stream _in;
        private readonly object _writeLock = new object();
        private readonly object _subscribeLock = new object();
        private readonly Dictionary<string, MessageConsumer> _consumers = new Dictionary<string, MessageConsumer>();
        private readonly ManualResetEvent _receipt = new ManualResetEvent(false);
        private string _error;
        private int _nextId;
        private volatile bool _started;
        private volatile bool _closed;

        internal Connection(Uri uri, string user, string password)
        {
            _uri = uri;
            _user = user;
            _password = password;
        }

        public string ClientId { get; set; }

        public bool IsStarted => _started;

        public event ExceptionListener ExceptionListener;

        public void Start()
        {
            if (_started)
                return;
            _client = new TcpClient();
            _client.Connect(_uri.Host, _uri.Port);
            _in = new BufferedStream(_client.GetStream());

            var headers = new List<string> { "accept-version:1.1", "host:" + _uri.Host, "heart-beat:0,0" };
            if (!string.IsNullOrEmpty(_user)) headers.Add("login:" + _user);
            if (!string.IsNullOrEmpty(_password)) headers.Add("passcode:" + _password);
            if (!string.IsNullOrEmpty(ClientId)) headers.Add("client-id:" + ClientId);
            Send("CONNECT", headers);

            Frame reply = ReadFrame();
            if (reply.Command != "CONNECTED")
            {
                _client.Close();
                throw new IOException("STOMP connect refused: " + reply.Get("message"));
            }
            _started = true;
            new Thread(ReadLoop) { IsBackground = true, Name = "STOMP reader " + ClientId }.Start();
        }

        public void Close()
        {
            _closed = true;
            _started = false;
            if (_client == null)
                return;
            try { Send("DISCONNECT", new List<string>()); } catch (Exception) { }
            _client.Close();
        }

        public ISession CreateSession()
        {
            return new Session(this);
        }

        // SUBSCRIBE and wait for the broker's RECEIPT, so the subscription is live on return.
        internal void Subscribe(MessageConsumer consumer, List<string> headers)
        {
            lock (_subscribeLock)
            {
                string id = Interlocked.Increment(ref _nextId).ToString();
                lock (_consumers) _consumers[id] = consumer;
                headers.Add("id:" + id);
                headers.Add("ack:auto");
                headers.Add("receipt:" + id);
                _error = null;
                _receipt.Reset();
                Send("SUBSCRIBE", headers);
                if (!_receipt.WaitOne(10000))
                    throw new IOException("STOMP subscribe: no receipt from the broker");
                if (_error != null || !_started)
                    throw new IOException("STOMP subscribe failed: " + (_error ?? "connection closed"));
            }
        }

        private void ReadLoop()
        {
            try
            {
                while (true)
                {
                    Frame f = ReadFrame();
                    if (f.Command == "MESSAGE")
                    {
                        MessageConsumer c;
                        lock (_consumers) _consumers.TryGetValue(f.Get("subscription") ?? "", out c);
                        // Every MESSAGE frame is handed on as a text message, whatever its body;
                        // the real client also delivers bytes, map and other message types.
                        c?.Deliver(new TextMessage(f.Body));
                    }
                    else if (f.Command == "RECEIPT")
                    {
                        _receipt.Set();
                    }
                    else if (f.Command == "ERROR")
                    {
                        _error = f.Get("message") ?? f.Body;
                        _receipt.Set();
                    }
                }
            }
            catch (Exception e)
            {
                _started = false;
                _receipt.Set();
                if (_closed || e is ThreadAbortException || e.InnerException is ThreadAbortException)
                    return; // closed by us, or the process is exiting
                _client.Close();
                // So the exception listener runs only once the broker takes connections again or
                // 30 seconds have passed; the real client on a plain tcp URI calls it as soon as
                // the transport fails.
                WaitForBroker();
                try
                {
                    ExceptionListener?.Invoke(e);
                }
                catch (Exception listenerError)
                {
                    // e.g. its reconnect failed: must not end the process from this thread
                    System.Diagnostics.Trace.WriteLine("Apache.NMS exception listener failed: " + listenerError);
                }
            }
        }

        // After a drop, wait (up to 30 s) until the broker takes connections again, so that a
        // listener which reconnects at once (RemoteConnection) finds it back after a broker restart.
        private void WaitForBroker()
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < end)
            {
                try
                {
                    using (var probe = new TcpClient())
                    {
                        probe.Connect(_uri.Host, _uri.Port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(500);
                }
            }
        }

        private void Send(string command, List<string> headers)
        {
            var sb = new StringBuilder(command).Append('\n');
            foreach (string h in headers)
                sb.Append(h).Append('\n');
            sb.Append('\n').Append('\0');
            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
            lock (_writeLock)
                _client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private Frame ReadFrame()
        {
            string command;
            do command = ReadLine(); while (command.Length == 0); // skip heart-beats / frame ends
            var frame = new Frame { Command = command };
            for (string line = ReadLine(); line.Length > 0; line = ReadLine())
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !frame.Headers.ContainsKey(line.Substring(0, colon)))
                    frame.Headers[line.Substring(0, colon)] = line.Substring(colon + 1);
            }
            var body = new MemoryStream();
            string length = frame.Get("content-length");
            if (length != null)
            {
                int n = int.Parse(length);
                for (int i = 0; i < n; i++)
                    body.WriteByte((byte)ReadByte());
                ReadByte(); // the frame's NUL
            }
            else
            {
                for (int b = ReadByte(); b != 0; b = ReadByte())
                    body.WriteByte((byte)b);
            }
            frame.Body = Encoding.UTF8.GetString(body.ToArray());
            return frame;
        }

        private string ReadLine()
        {
            var line = new MemoryStream();
            for (int b = ReadByte(); b != '\n'; b = ReadByte())
                if (b != '\r')
                    line.WriteByte((byte)b);
            return Encoding.UTF8.GetString(line.ToArray());
        }

        private int ReadByte()
        {
            int b = _in.ReadByte();
            if (b < 0)
                throw new IOException("The broker closed the connection");
            return b;
        }

        private class Frame
        {
            public string Command;
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
            public string Body;

            public string Get(string name)
            {
                string v;
                return Headers.TryGetValue(name, out v) ? v : null;
            }
        }
    }

    internal class Session : ISession
    {
        private readonly Connection _connection;

        public Session(Connection connection)
        {
            _connection = connection;
        }

        public ITopic GetTopic(string name)
        {
            return new Topic(name);
        }

        public IMessageConsumer CreateDurableConsumer(ITopic destination, string name, string selector, bool noLocal)
        {
            var consumer = new MessageConsumer();
            var headers = new List<string> { "destination:/topic/" + destination.TopicName, "activemq.subscriptionName:" + name };
            if (!string.IsNullOrEmpty(selector)) headers.Add("selector:" + selector);
            if (noLocal) headers.Add("activemq.noLocal:true");
            // This needs a started connection, since Send writes to the socket that Start opens;
            // the real client lets consumers be created before Start and only holds back delivery
            // until then.
            _connection.Subscribe(consumer, headers);
            return consumer;
        }
    }

    internal class Topic : ITopic
    {
        public Topic(string name)
        {
            TopicName = name;
        }

        public string TopicName { get; }
    }

    internal class MessageConsumer : IMessageConsumer
    {
        public event MessageListener Listener;

        internal void Deliver(IMessage message)
        {
            try
            {
                Listener?.Invoke(message);
            }
            catch (Exception e)
            {
                // a failing listener is not a broken connection
                System.Diagnostics.Trace.WriteLine("Apache.NMS listener failed: " + e);
            }
        }
    }

    internal class TextMessage : ITextMessage
    {
        public TextMessage(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
