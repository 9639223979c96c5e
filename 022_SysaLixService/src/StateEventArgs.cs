/*
 * Event data for a container item's state change. It carries the item, the state it left and the
 * state it entered, and the constructor takes the old state first.
 */
using System;

namespace SysaLix.Service
{
    public class StateEventArgs : EventArgs
    {
        public ServiceState ToStatus { get; }
        public ServiceState FromStatus { get; }
        public ContainerItem Source { get; }
        public StateEventArgs(ContainerItem sender, ServiceState from, ServiceState to)
        {
            Source = sender;
            FromStatus = from;
            ToStatus = to;
        }
    }
}
