using System;
using SysaLix.Service;

namespace DaldeZo.InspectorServer.Services
{
    /// <summary>
    /// The node on the message bus, as the main window shows it.
    /// </summary>
    interface IInspectorNode : IRoleInterface
    {
        string NodeName { get; }

        bool Connected { get; }

        string HostName { get; }

        event EventHandler StatusChanged;
    }
}
