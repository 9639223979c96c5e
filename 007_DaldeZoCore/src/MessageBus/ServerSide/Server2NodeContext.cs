/*
 * Binds one server-side connection to the central server and tracks the identity of the node
 * behind it. The constructor subscribes to the connection's message and disconnect events.
 * SyncInfo then sends a hello carrying the server name and waits for the node's info reply, which
 * fills NodeType, NodeName and MachineName. Send and reply calls pass straight through to the
 * connection, and received messages are raised again from this object.
 */
using System;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio.Network;
using SysaLix.Briterio.Network.ServerSide;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    /// <summary>
    /// 中心服务端与客户端的上下文
    /// </summary>
    public class Server2NodeContext:IDisposable
    {
        /// <summary>
        /// Used only for its Name, which is sent in the hello during SyncInfo.
        /// </summary>
        private readonly CentralServer _server;
        /// <summary>
        /// This context owns the connection: Dispose disconnects it and disposes it.
        /// </summary>
        private readonly Server2ClientConnection _connection;
        /// <summary>
        /// 客户端的Node名
        /// </summary>
        public string NodeName { get; protected set; }

        /// <summary>
        /// 客户端的Node类型
        /// </summary>
        public NodeType NodeType { get; protected set; }
        
        /// <summary>
        /// 客户端地址信息
        /// </summary>
        public string ClientAddress { get; protected set; }
        
        /// <summary>
        /// 客户端机器名
        /// </summary>
        public string MachineName { get; protected set; }

        /// <summary>
        /// 连接ID
        /// </summary>
        public IntPtr ConnId => _connection.ConnId;

        /// <summary>
        /// 异步发送消息
        /// </summary>
        /// <param name="message">消息</param>
        /// <returns>发送成功返回true,发送失败返回false</returns>
        public bool SendMessage(IMessage message)
        {
            return _connection.SendMessage(message);
        }

        /// <summary>
        /// 发送带会话消息
        /// </summary>
        /// <param name="message">需要发送的会话消息</param>
        /// <returns>需要继续等待消息后回调的等待柄</returns>
        public WaitReplyHandle SendWait(ISessionMessage message)
        {
            return _connection.SendWait(message);
        }

        /// <summary>
        /// 回复会话消息
        /// </summary>
        /// <param name="session">会话ID</param>
        /// <param name="message">回复的消息</param>
        /// <returns>如果回复消息成功，返回true，否则返回false.</returns>
        public bool Reply(long session,IReplyMessage message)
        {
            return _connection.Reply(session, message);
        }

        /// <summary>
        /// 回复对应的消息，并返回等待柄
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        /// <param name="message">回复的消息</param>
        /// <returns>需要继续等待消息后回调的等待柄</returns>
        public WaitReplyHandle ReplyWait(long sessionId, ISessionMessage message)
        {
            return _connection.ReplyWait(sessionId, message);
        }

        /// <summary>
        /// 收到节点通知消息
        /// </summary>
        public event EventHandler<IMessage> MessageReceived;

        /// <inheritdoc />
        public Server2NodeContext(CentralServer server, Server2ClientConnection connection)
        {
            _server = server;
            _connection = connection;
            // Copied once here, unlike ConnId, which is read from the connection each time.
            ClientAddress = connection.ClientAddress;
            _connection.MessageReceived += OnMessageReceived;
            _connection.Disconnected += OnDisconnected;
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        protected virtual void OnDisconnected(object sender, EventArgs e)
        {
            
        }

        private void OnMessageReceived(object sender, IMessage e)
        {
            // Passes the message through unchanged; if there are no subscribers it is dropped.
            MessageReceived?.Invoke(this,e);
        }

        /// <summary>
        /// 同步节点信息
        /// </summary>
        /// <returns>成功返回true,失败返回false</returns>
        public bool SyncInfo()
        {
            // The using block disposes the wait handle on both the success path and the failure
            // path.
            using (var reply = _connection.SendWait(
                new CentralServerHello(_server.Name)))
            {
                // Waits up to 5000 ms for a NodeClientInfo reply. If Wait returns false, the
                // identity properties keep their earlier values and the method returns false.
                if (reply.Wait(out NodeClientInfo resp, 5000))
                {
                    NodeType = resp.NodeType;
                    NodeName = resp.ClientName;
                    MachineName = resp.MachineName;
                    return true;
                }

                return false;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The connection is disconnected while the handlers are still attached, and only then
            // are they detached and the connection disposed.
            _connection.Disconnect();
            _connection.Disconnected -= OnDisconnected;
            _connection.MessageReceived -= OnMessageReceived;
            _connection.Dispose();
        }
    }
}
