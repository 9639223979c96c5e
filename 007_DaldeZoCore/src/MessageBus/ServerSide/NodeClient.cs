/*
 * Wraps one connected node on the server side, reading its identity from a Server2NodeContext.
 * Send and reply calls are forwarded to that context unchanged. Incoming messages are raised again
 * as ClientMessageEventArgs events, except performance notices, which are used to update
 * PerformanceInfo and never reach MessageReceived subscribers. Disposing the client detaches its
 * handler and disposes the context, so the client owns that context.
 */
using System;
using DaldeZo.Network.MessageBus;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio.Network;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    /// <summary>
    /// CentralServer节点客户端
    /// </summary>
    public abstract class NodeClient : IDisposable
    {
        /// <summary>
        /// Identity properties read this context on each access, so they show whatever the context
        /// holds at that moment, including values set by a later SyncInfo.
        /// </summary>
        private readonly Server2NodeContext _context;

        /// <summary>
        /// 消息处理睥性能信息
        /// </summary>
        public ClientPerformanceInfo PerformanceInfo { get; }

        /// <summary>
        /// 节点名称
        /// </summary>
        public string NodeName => _context.NodeName;

        /// <summary>
        /// 节点类型
        /// </summary>
        public NodeType NodeType => _context.NodeType;

        /// <summary>
        /// 节点地址
        /// </summary>
        public string ClientAddress => _context.ClientAddress;

        /// <summary>
        /// 节点所在主机名
        /// </summary>
        public string MachineName => _context.MachineName;

        /// <summary>
        /// 当前客户端对应的通信ID
        /// </summary>
        public IntPtr ConnId { get; }

        /// <inheritdoc />
        protected NodeClient(Server2NodeContext context)
        {
            // The node name is taken from the context at construction time, so PerformanceInfo
            // only gets the real name if the context has already been synced.
            PerformanceInfo = new ClientPerformanceInfo(context.NodeName);
            _context = context;
            ConnId = context.ConnId;
            // This handler is removed in Dispose, so a disposed client stops relaying the
            // context's messages.
            _context.MessageReceived += ContextOnMessageReceived;
        }

        private void ContextOnMessageReceived(object sender,  IMessage e)
        {
            //自动处理性能响应
            if (e is NodePerformanceNotice performanceNotice)
            {
                // Performance notices are used up here and are not passed on to MessageReceived.
                PerformanceInfo.Update(performanceNotice);
            }
            else
            {
                // A new args object is built for each message, so each message has its own handled
                // flag. If nobody is subscribed, the message is dropped.
                MessageReceived?.Invoke(this, new ClientMessageEventArgs(this, e));
            }
        }
        
        /// <summary>
        ///   发送消息
        /// </summary>
        /// <param name="message">消息</param>
        /// <returns>发送成功返回true,发送失败返回false</returns>
        public bool SendMessage(IMessage message)
        {
            // The return value comes straight from the context's connection, and this class adds
            // no retry.
            return _context.SendMessage(message);
        }

        /// <summary>
        ///  发送带会话消息
        /// </summary>
        /// <param name="message">需要发送的会话消息</param>
        /// <returns>需要继续等待消息后回调的等待柄</returns>
        public WaitReplyHandle SendWait(ISessionMessage message)
        {
            return _context.SendWait(message);
        }

        /// <summary>
        /// 会话消息回复
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        /// <param name="message">回复的消息</param>
        /// <returns>如果回复消息成功，返回true，否则返回false.</returns>
        public bool Reply(long sessionId,IReplyMessage message)
        {
            return _context.Reply(sessionId, message);
        }

        
        /// <summary>
        /// 回复对应的消息，并返回等待柄
        /// </summary>
        /// <param name="sessionId">会话ID</param>
        /// <param name="message">回复的消息</param>
        /// <returns>需要继续等待消息后回调的等待柄</returns>
        public WaitReplyHandle ReplyWait(long sessionId, ISessionMessage message)
        {
            return _context.ReplyWait(sessionId, message);
        }

       

        /// <summary>
        /// 消息接收触发
        /// </summary>
        public event EventHandler<ClientMessageEventArgs> MessageReceived;

        /// <inheritdoc />
        public void Dispose()
        {
            // The handler is detached before the context is disposed, so messages arriving during
            // teardown are not relayed.
            _context.MessageReceived -= ContextOnMessageReceived;
            _context.Dispose();
        }
    }
}
