/*
 * Service role that starts and stops grabbing, and raises events when a board-side grab context is
 * created and for each grab event.
 */
using DaldeZo.Network.MessageBus.Messages;

using SysaLix.Common;
using SysaLix.Service;
using System;

namespace DaldeZo.ImageGrabServer.Services
{
    interface IImageGrabService : IRoleInterface
    {
        IActionResult StartGrab();

        IActionResult StopGrab();
        event EventHandler<IBoardSideGrabContext> GrabContextCreated;

        event EventHandler<GrabEventData> GrabEvent;
    }
}
