/*
 * Event data pairing a received message with the ServerProxyClient it came from, plus a one-way
 * handled flag that handlers can set.
 */
using DaldeZo.Network.MessageBus.ClientSide;
using System;
using SysaLix.Briterio.Network;


namespace DaldeZo.Network
{
    public sealed class ClientMessageEventArgs : EventArgs
    {
        public bool IsHandled { get; private set; }

        public ServerProxyClient Client { get; }

        public IMessage Message { get; }

        public ClientMessageEventArgs(ServerProxyClient client, IMessage message)
        {
            Client = client;
            Message = message;
        }

        /// <summary>
        /// Calling it again does nothing; once set, IsHandled stays true, because nothing here
        /// clears it.
        /// </summary>
        public void Handle()
        {
            if (IsHandled)
                return;

            IsHandled = true;
        }
    }
}
