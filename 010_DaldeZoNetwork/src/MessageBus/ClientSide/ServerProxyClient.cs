/*
 * Wraps a Client2ServerConnection as one node's link to the central server. Incoming messages are
 * split in OnMessageReceived: a CentralServerHello is answered at once with a NodeClientInfo
 * describing this node, and every other message is raised through the Message event. Address,
 * Port, AutoReconnect and StatusChanged pass straight through to the connection, and the send and
 * reply methods forward their arguments unchanged.
 */
using DaldeZo.Network.MessageBus.Messages;
using System;
using SysaLix.Briterio.Network;
using SysaLix.Briterio.Network.ClientSide;

namespace DaldeZo.Network.MessageBus.ClientSide
{
    public sealed class ServerProxyClient:IDisposable
    {
        private readonly Client2ServerConnection _connection;

        public ServerProxyClient(IMessageSerializer serializer)
        {
            _connection = new Client2ServerConnection(serializer);
            // Subscribed for the object's lifetime; Dispose removes it.
            _connection.MessageReceived += OnMessageReceived;
        }

        public string NodeName { get; set; }

        /// <summary>
        /// Only Connect sets it, so it stays Unknown until the first Connect call.
        /// </summary>
        public NodeType NodeType { get; private set; }

        public event EventHandler<IMessage> Message;

        private void OnMessageReceived(object sender, IMessage e)
        {
            switch (e)
            {
                // The reply reuses the hello's session id and reads NodeName and NodeType at this
                // moment, so both must be set before a hello can arrive; the hello itself is never
                // passed on to Message.
                case CentralServerHello hello:
                    Reply(hello.SessionId, new NodeClientInfo
                    {
                        ClientName = NodeName,
                        MachineName = Environment.MachineName,
                        NodeType = this.NodeType
                    });
                    break;
                default:
                    OnMessage(e);
                    break;
            }
        }

        public bool IsConnected => _connection.IsConnected;

        public ushort Port
        {
            get => _connection.Port;
            set => _connection.Port = value;
        }

        public string Address
        {
            get => _connection.Address;
            set => _connection.Address = value;
        }

        public bool AutoReconnect
        {
            get => _connection.AutoReconnect;
            set => _connection.AutoReconnect = value;
        }

        public event EventHandler StatusChanged
        {
            add => _connection.StatusChanged += value;
            remove => _connection.StatusChanged -= value;
        }

        public bool Connect(NodeType nodeType)
        {
            // Recorded before connecting so a hello arriving during or right after Connect is
            // answered with this type.
            NodeType = nodeType;
            _connection.Address = Address;
            _connection.Port = Port;
            return _connection.Connect();
        }

        public void Dispose()
        {
            // Disconnects, then unhooks OnMessageReceived before the connection is disposed.
            _connection.Disconnect();
            _connection.MessageReceived -= OnMessageReceived;
            _connection.Dispose();
        }

        private void OnMessage(IMessage e)
        {
            Message?.Invoke(this, e);
        }

        public void Disconnect() => _connection.Disconnect();

        public bool SendMessage(IMessage message) => _connection.SendMessage(message);

        public WaitReplyHandle SendWait(ISessionMessage message) => _connection.SendWait(message);

        public bool Reply(long sessionId, IReplyMessage message) => _connection.Reply(sessionId, message);

        public WaitReplyHandle ReplyWait(long sessionId, ISessionMessage message) => _connection.ReplyWait(sessionId, message);
    }
    
    
}
