// Part of the HP-Socket stand-in (see HPSocket.cs): the TCP pack client.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace HPSocket.Tcp
{
    /// <summary>
    /// Connects to Address:Port. Raises OnConnect once connected, one OnReceive per pack the server
    /// sent, and OnClose once when the connection ends (Stop included). A failed connect raises
    /// nothing; Connect returns false.
    /// </summary>
    public class TcpPackClient : IClient, IDisposable
    {
        private readonly object _stateLock = new object();
        private PackConnection _connection;
        private bool _disposed;

        /// <summary>When false, Connect returns once the connection is made or has failed.</summary>
        public bool Async { get; set; } = true;
        public string Address { get; set; } = "127.0.0.1";
        public ushort Port { get; set; }
        public bool IsConnected => _connection?.IsOpen == true;

        public event ClientConnectEventHandler OnConnect;
        public event ClientReceiveEventHandler OnReceive;
        public event ClientSendEventHandler OnSend;
        public event ClientCloseEventHandler OnClose;

        /// <summary>True when connected (or, with Async, when the attempt has started); false once disposed.</summary>
        public bool Connect()
        {
            if (_disposed)
                return false;
            if (!Async)
                return ConnectCore();
            Task.Run(() => ConnectCore());
            return true;
        }

        private bool ConnectCore()
        {
            PackConnection connection;
            lock (_stateLock)
            {
                if (IsConnected)
                    return true;
                Socket socket = null;
                try
                {
                    var address = PackConnection.Resolve(Address);
                    socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    socket.Connect(new IPEndPoint(address, Port));
                }
                catch (Exception e) when (e is SocketException || e is ArgumentException || e is InvalidOperationException)
                {
                    socket?.Close();
                    return false;
                }
                connection = new PackConnection(socket, IntPtr.Zero,
                    data => PackConnection.Raise(OnReceive, h => h(this, data)),
                    (c, operation, errorCode) => PackConnection.Raise(OnClose, h => h(this, operation, errorCode)));
                _connection = connection;
            }
            if (PackConnection.Raise(OnConnect, h => h(this)) == HandleResult.Error)
            {
                connection.Close(SocketOperation.Connect, 0);
                return false;
            }
            connection.StartReceiving();
            return true;
        }

        public bool Send(byte[] data, int length)
        {
            var connection = _connection;
            if (connection == null || !connection.Send(data, length))
                return false;
            if (OnSend != null)
            {
                var sent = new byte[length];
                Buffer.BlockCopy(data, 0, sent, 0, length);
                PackConnection.Raise(OnSend, h => h(this, sent));
            }
            return true;
        }

        /// <summary>Closes the connection; OnClose is raised before this returns.</summary>
        public bool Stop()
        {
            var connection = _connection;
            return connection != null && connection.Close(SocketOperation.Close, 0);
        }

        public void Dispose()
        {
            _disposed = true;
            Stop();
        }
    }
}
