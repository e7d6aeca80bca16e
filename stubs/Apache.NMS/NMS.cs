// Stand-in for the Apache.NMS API (interfaces and delegates): only the members the project calls.
using System;

namespace Apache.NMS
{
    public delegate void ExceptionListener(Exception exception);

    public delegate void MessageListener(IMessage message);

    public interface IConnectionFactory
    {
        IConnection CreateConnection(string userName, string password);
    }

    /// <summary>
    /// Unlike the real IConnection, this one does not extend IDisposable, so it cannot be used in a
    /// using statement.
    /// </summary>
    public interface IConnection
    {
        string ClientId { get; set; }
        bool IsStarted { get; }
        event ExceptionListener ExceptionListener;
        void Start();
        void Close();
        ISession CreateSession();
    }

    public interface ISession
    {
        ITopic GetTopic(string name);
        IMessageConsumer CreateDurableConsumer(ITopic destination, string name, string selector, bool noLocal);
    }

    public interface IDestination { }

    public interface ITopic : IDestination
    {
        string TopicName { get; }
    }

    public interface IMessageConsumer
    {
        event MessageListener Listener;
    }

    public interface IMessage { }

    public interface ITextMessage : IMessage
    {
        string Text { get; }
    }
}
