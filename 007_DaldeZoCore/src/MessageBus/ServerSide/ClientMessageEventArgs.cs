/*
 * Carries one message from a node client to event subscribers, with a one-way handled flag. A
 * subscriber sets the flag through Handle, and later handlers can check IsHandled.
 */
using System;
using SysaLix.Briterio.Network;

namespace DaldeZo.Core.MessageBus.ServerSide
{
    /// <summary>
    /// 代表着一个终端消息的处理
    /// </summary>
    public sealed class ClientMessageEventArgs:EventArgs
    {
        /// <summary>
        /// 消息对应的客户端
        /// </summary>
        public NodeClient Client { get; }

        /// <summary>
        /// 客户端的原始消息
        /// </summary>
        public IMessage Message { get;  }

        public ClientMessageEventArgs(NodeClient client,IMessage message)
        {
            Client = client;
            Message = message;
        }

        /// <summary>
        /// 标记该消息已处理
        /// </summary>
        public void Handle()
        {
            // Calling Handle again does nothing, and the flag never goes back to false.
            if (IsHandled)
            {
                return;
            }

            IsHandled = true;
        }

        /// <summary>
        /// 该消息是否被处理
        /// </summary>
        public bool IsHandled { get; private set; }
    }
}
