// Part of the HP-Socket stand-in (see HPSocket.cs): the TCP pack server.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace HPSocket.Tcp
{
    /// <summary>
    /// Listens on Address:Port. For each accepted connection it raises OnAccept, then OnHandShake,
    /// then one OnReceive per pack the peer sent, and OnClose once when the connection ends.
    /// </summary>
    public class TcpPackServer : IServer, IDisposable
    {
        private readonly ConcurrentDictionary<IntPtr, PackConnection> _connections =
            new ConcurrentDictionary<IntPtr, PackConnection>();
        private readonly ManualResetEvent _stopped = new ManualResetEvent(true);
        private readonly object _stateLock = new object();
        private Socket _listener;
        private long _lastConnId;
        private bool _disposed;

        public string Address { get; set; } = "0.0.0.0";
        public ushort Port { get; set; }
        public bool HasStarted { get; private set; }

        public event ServerAcceptEventHandler OnAccept;
        public event ServerHandShakeEventHandler OnHandShake;
        public event ServerReceiveEventHandler OnReceive;
        public event ServerSendEventHandler OnSend;
        public event ServerCloseEventHandler OnClose;
        public event ServerShutdownEventHandler OnShutdown;

        [DllImport("libc", SetLastError = true)]
        private static extern int setsockopt(int socket, int level, int name, ref int value, int length);

        public bool Start()
        {
            lock (_stateLock)
            {
                if (HasStarted || _disposed)
                    return false;
                Socket listener = null;
                try
                {
                    var address = PackConnection.Resolve(Address);
                    listener = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    // Mono's ReuseAddress also sets SO_REUSEPORT, which lets a second server listen on the same
                    // port; SO_REUSEADDR alone only lets a stopped server's port (TIME_WAIT) be bound again at once.
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        int one = 1;
                        setsockopt((int)listener.Handle, 1 /* SOL_SOCKET */, 2 /* SO_REUSEADDR */, ref one, sizeof(int));
                    }
                    listener.Bind(new IPEndPoint(address, Port));
                    // The backlog is fixed at 128 here, whereas HP-Socket takes it from its
                    // SocketListenQueue setting.
                    listener.Listen(128);
                }
                catch (Exception e) when (e is SocketException || e is ArgumentException || e is InvalidOperationException)
                {
                    listener?.Close();
                    return false;
                }
                _listener = listener;
                HasStarted = true;
                _stopped.Reset();
                new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "HPSocket accept" }.Start();
                return true;
            }
        }

        private void AcceptLoop(Socket listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.Accept();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                var connId = new IntPtr(Interlocked.Increment(ref _lastConnId));
                var connection = new PackConnection(socket, connId,
                    data => PackConnection.Raise(OnReceive, h => h(this, connId, data)), Closed);
                _connections[connId] = connection;
                if (PackConnection.Raise(OnAccept, h => h(this, connId, connection.Handle)) == HandleResult.Error)
                {
                    connection.Close(SocketOperation.Accept, 0);
                    continue;
                }
                if (PackConnection.Raise(OnHandShake, h => h(this, connId)) == HandleResult.Error)
                {
                    connection.Close(SocketOperation.Accept, 0);
                    continue;
                }
                connection.StartReceiving();
            }
        }

        private void Closed(PackConnection connection, SocketOperation operation, int errorCode)
        {
            _connections.TryRemove(connection.Id, out _);
            PackConnection.Raise(OnClose, h => h(this, connection.Id, operation, errorCode));
        }

        /// <summary>Stops listening, closes every connection (each raises OnClose), then raises OnShutdown.</summary>
        public bool Stop()
        {
            lock (_stateLock)
            {
                if (!HasStarted)
                    return false;
                HasStarted = false;
                _listener.Close();
                _listener = null;
            }
            foreach (var connection in _connections.Values)
                connection.Close(SocketOperation.Close, 0);
            PackConnection.Raise(OnShutdown, h => h(this));
            _stopped.Set();
            return true;
        }

        /// <summary>Waits until the server is stopped; true when it is.</summary>
        public bool Wait(int milliseconds = -1) => _stopped.WaitOne(milliseconds);

        /// <summary>
        /// The frame is written on the caller's thread before Send returns, and OnSend is raised
        /// there with a copy of the sent bytes. HP-Socket instead queues the data and raises OnSend
        /// later from its worker threads.
        /// </summary>
        public bool Send(IntPtr connId, byte[] data, int length)
        {
            if (!_connections.TryGetValue(connId, out var connection) || !connection.Send(data, length))
                return false;
            if (OnSend != null)
            {
                var sent = new byte[length];
                Buffer.BlockCopy(data, 0, sent, 0, length);
                PackConnection.Raise(OnSend, h => h(this, connId, sent));
            }
            return true;
        }

        /// <summary>Closes one connection; its OnClose is raised before this returns.</summary>
        public bool Disconnect(IntPtr connId, bool force = true)
        {
            // Here force is ignored and every Disconnect closes at once, whereas HP-Socket uses it
            // to choose between a forced and a graceful close.
            return _connections.TryGetValue(connId, out var connection) && connection.Close(SocketOperation.Close, 0);
        }

        public bool GetRemoteAddress(IntPtr connId, out string address, out ushort port)
        {
            if (_connections.TryGetValue(connId, out var connection))
            {
                address = connection.RemoteAddress;
                port = connection.RemotePort;
                return true;
            }
            address = null;
            port = 0;
            return false;
        }

        public void Dispose()
        {
            _disposed = true;
            Stop();
        }
    }
}
