/*
 * Message client that tags session messages with a PackId so replies can be paired with requests.
 * Incoming messages go through OnMessage in a fixed order: a server hello is answered with this
 * node's name and type, broadcasts raise BroadcastMessage, session messages claimed by a waiter go
 * to the message pipe, and everything else raises Message. Outgoing ids come from one counter
 * shared by CreateMessage, Send and SendWait, while Reply and ReplyWait reuse the incoming PackId.
 * SendWait and ReplyWait register their wait before sending and cancel it if sending throws.
 */
using DaldeZo.Common.MessageBus.Messages;
using DaldeZo.Network;
using DaldeZo.Network.ClientSide;
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace DaldeZo.Common.MessageBus.ClientSide
{
    public class NodeClient : ClientBase
    {
        /// <summary>
        /// OnMessage pushes session messages into this pipe, and SendWait and ReplyWait register
        /// and cancel waits on it by PackId.
        /// </summary>
        private readonly MessagePipe _incomingMessagePipe = new MessagePipe();

        /// <summary>
        /// This counter is read and advanced only through Interlocked calls.
        /// </summary>
        private long _packId = 0;

        public NodeClient(IMessageSerializer serializer) : base(serializer)
        {
        }

        public string NodeName { get; set; }

        public NodeType NodeType { get; private set; }

        public bool Connect(NodeType nodeType)
        {
            // NodeType is set before connecting because the NodeClientInfo sent in answer to a
            // server hello reads it. NodeName should likewise be set before calling.
            this.NodeType = nodeType;
            return Connect();
        }

        protected override bool OnMessage(IMessage message)
        {
            // Every branch returns true, so each incoming message counts as handled here.
            if (message is CentralServerHello hello)
            {
                // Reply copies the hello's PackId, so the answer carries the same id.
                Reply(hello, new NodeClientInfo() { ClientName = this.NodeName ,NodeType = this.NodeType});
                return true;
            }
            else if (message is BroadcastMessage broadcastMessage)
            {
                OnBroadcastMessage(broadcastMessage);
                return true;
            }

            // A reply that a SendWait or ReplyWait caller waits for goes to its wait handle.
            if (message is ISessionMessage session && _incomingMessagePipe.Push(session))
                return true;

            // Anything else goes to the general Message event.
            this.Message?.Invoke(this, message);
            return true;
        }
        protected virtual void OnBroadcastMessage(BroadcastMessage message)
        {
            this.BroadcastMessage?.Invoke(this, message);
        }

        public event EventHandler<BroadcastMessage> BroadcastMessage;

        public event EventHandler<IMessage> Message;

        public T CreateMessage<T>(Action<T> action = null) where T : IMessage, new()
        {
            T message = new T();
            // Add returns the value after adding, so with the counter at 0 the message gets PackId
            // 1.
            if (message is ISessionMessage sessionMessage)
            {
                // Send and SendWait also use Interlocked, so every increment of the counter is
                // atomic.
                sessionMessage.PackId = Interlocked.Add(ref _packId, 1);
            }
            action?.Invoke(message);

            return message;
        }


        /// <summary>
        /// 创建回复消息
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="fromMessage"></param>
        /// <param name="action"></param>
        public T CreateReply<T>(ISessionMessage fromMessage, Action<T> action = null) where T : ISessionMessage, new()
        {
            // The PackId is copied from the incoming message and no new id is drawn from the
            // counter.
            T message = new T()
            {
                PackId = fromMessage.PackId,
            };
            action?.Invoke(message);

            return message;
        }

        /// <summary>
        /// Synchronized locks this instance for the whole call, so concurrent Send calls run one at
        /// a time. SendWait and Reply do not take that lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool Send<T>(T message) where T : IMessage, new()
        {
            if (message is ISessionMessage session)
            {
                // Taking the value before the increment means the first message sent gets PackId 0,
                // and any id set earlier by CreateMessage is overwritten.
                session.PackId = Interlocked.Increment(ref _packId) - 1;
            }
            return this.SendMessage(message);
        }

        public MessageWaitHandle SendWait(ISessionMessage message)
        {
            // The id is assigned and the wait registered before sending, so a reply that arrives
            // at once still finds its waiter.
            message.PackId = Interlocked.Increment(ref _packId) - 1;
            var result = _incomingMessagePipe.WaitMessage(message.PackId);
            try
            {
                this.SendMessage(message);
                return result;
            }
            catch
            {
                // The wait is cancelled before rethrowing, so no waiter is left behind for this
                // PackId.
                _incomingMessagePipe.CancelWait(message.PackId);
                throw;
            }
        }

        public bool Reply(ISessionMessage fromMessage, ISessionMessage message)
        {
            // The incoming PackId is reused so the other side can pair this reply with its
            // request.
            message.PackId = fromMessage.PackId;
            return this.SendMessage(message);
        }

        public bool ReplyWait(ISessionMessage fromMessage, ISessionMessage message, out MessageWaitHandle waitHandle)
        {
            message.PackId = fromMessage.PackId;
            // The out handle is set before sending, so it exists even when SendMessage returns
            // false. If the send throws, the catch below cancels the wait.
            waitHandle = _incomingMessagePipe.WaitMessage(message.PackId);
            try
            {
                return this.SendMessage(message);
            }
            catch
            {
                _incomingMessagePipe.CancelWait(message.PackId);
                throw;
            }
        }
    }
}
