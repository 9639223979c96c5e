// Stand-in for the HP-Socket .NET wrapper, which is not served as a package here.
// Written from its callers (014 SysaLix.Briterio.Network, 010 DaldeZo.Network, 007 DaldeZo.Core):
// only the members they call, over real TCP sockets. "Pack" mode: every Send(data, length) travels
// as one frame (4-byte little-endian length, then the bytes) and arrives whole as one OnReceive on
// the other side. It only has to talk to itself.
using System;

namespace HPSocket
{
    /// <summary>What an event handler asks the socket component to do next.</summary>
    public enum HandleResult
    {
        Ok = 0,
        /// <summary>Carry on as with Ok.</summary>
        Ignore = 1,
        /// <summary>Close the connection the event came from.</summary>
        Error = 2,
    }

    /// <summary>The socket operation during which a connection was closed.</summary>
    public enum SocketOperation
    {
        Unknown = 0,
        Accept,
        Connect,
        Send,
        Receive,
        Close,
    }

    public delegate HandleResult ServerAcceptEventHandler(IServer sender, IntPtr connId, IntPtr client);
    public delegate HandleResult ServerHandShakeEventHandler(IServer sender, IntPtr connId);
    public delegate HandleResult ServerReceiveEventHandler(IServer sender, IntPtr connId, byte[] data);
    public delegate HandleResult ServerSendEventHandler(IServer sender, IntPtr connId, byte[] data);
    public delegate HandleResult ServerCloseEventHandler(IServer sender, IntPtr connId, SocketOperation socketOperation, int errorCode);
    public delegate HandleResult ServerShutdownEventHandler(IServer sender);

    public delegate HandleResult ClientConnectEventHandler(IClient sender);
    public delegate HandleResult ClientReceiveEventHandler(IClient sender, byte[] data);
    public delegate HandleResult ClientSendEventHandler(IClient sender, byte[] data);
    public delegate HandleResult ClientCloseEventHandler(IClient sender, SocketOperation socketOperation, int errorCode);

    public interface IServer
    {
        bool HasStarted { get; }

        /// <summary>Sends the first length bytes of data to one connection as one pack.</summary>
        bool Send(IntPtr connId, byte[] data, int length);

        bool Disconnect(IntPtr connId, bool force);

        bool GetRemoteAddress(IntPtr connId, out string address, out ushort port);

        event ServerCloseEventHandler OnClose;
    }

    public interface IClient
    {
    }
}
