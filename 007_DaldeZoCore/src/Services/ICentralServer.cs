/*
 * Contract for the message hub role. It keeps an observable list of connected node clients,
 * broadcasts messages among them, raises client messages as an event, and exposes a client
 * performance monitor.
 */
using System;
using DaldeZo.Core.MessageBus.ServerSide;
using SysaLix.Briterio.Collections;
using SysaLix.Common;
using SysaLix.Service;
using DaldeZo.Common.MessageBus.Messages;
using DaldeZo.Network;

namespace DaldeZo.Core.Services
{
    /// <summary>
    /// 多客户端消息互换中心接口对象
    /// </summary>
    public interface ICentralServer : IRoleInterface
    {
        ObservableList<INodeClient> Clients { get; }

        /// <summary>
        /// 在节点间传播一个消息 (服务端也会收到自己发出的广播)
        /// </summary>
        ActionResult BroadcastMessages(BroadcastMessage message);

        event EventHandler<IMessage> ClientMessage;

        IClientInfoMonitor ClientInfoMonitor { get; }

        T[] QueryClients<T>();
    }
}
