/*
 * Combines the IImageServer contract with a service role and adds a grab event for subscribers.
 */
using DaldeZo.Core.ImageGrab;
using DaldeZo.Network.MessageBus.Messages;

using SysaLix.Service;
using System;

namespace DaldeZo.ImageGrabServer.Services
{
    public interface IImageService : IImageServer, IRoleInterface
    {
        /// <summary>
        /// 采图事件
        /// </summary>
        event EventHandler<GrabEventData> GrabEvent;
    }
}
