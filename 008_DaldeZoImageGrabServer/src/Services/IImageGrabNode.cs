/*
 * Service role that gives a node's name, its host and a connection flag, and raises an event when
 * its status changes.
 */
using SysaLix.Service;

using System;

namespace DaldeZo.ImageGrabServer.Services
{
    interface IImageGrabNode : IRoleInterface
    {
        string NodeName { get; }

        bool Connected { get; }
        string HostName { get; }

        event EventHandler StatusChanged;
    }
}
