/*
 * Event data pairing a log entry with the ContainerItem that produced it, as raised by that item's
 * Message event.
 */
using System;

namespace SysaLix.Service
{
    public class MessageEventArgs : EventArgs
    {
        public ContainerItem Source { get; }

        public LogMessage Message { get; }

        public MessageEventArgs(ContainerItem sender, LogMessage message)
        {
            this.Source = sender;
            this.Message = message;

        }
    }
}
