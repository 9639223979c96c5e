// Part of the HP-Socket stand-in (see HPSocket.cs): one TCP connection carrying length-prefixed packs.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HPSocket.Tcp
{
    internal sealed class PackConnection
    {
        private readonly Socket _socket;
        private readonly object _sendLock = new object();
        private readonly Func<byte[], HandleResult> _onReceive;
        private readonly Action<PackConnection, SocketOperation, int> _onClosed;
        private int _closed;

        public PackConnection(Socket socket, IntPtr id, Func<byte[], HandleResult> onReceive,
            Action<PackConnection, SocketOperation, int> onClosed)
        {
            _socket = socket;
            _socket.NoDelay = true;
            _onReceive = onReceive;
            _onClosed = onClosed;
            Id = id;
            if (socket.RemoteEndPoint is IPEndPoint remote)
            {
                RemoteAddress = remote.Address.ToString();
                RemotePort = (ushort)remote.Port;
            }
        }

        public IntPtr Id { get; }
        public IntPtr Handle => _socket.Handle;
        public string RemoteAddress { get; }
        public ushort RemotePort { get; }
        public bool IsOpen => Volatile.Read(ref _closed) == 0;

        /// <summary>Writes one pack: its length as 4 bytes (little-endian), then its bytes.</summary>
        public bool Send(byte[] data, int length)
        {
            if (data == null || length < 0 || length > data.Length)
                return false;
            var frame = new byte[length + 4];
            frame[0] = (byte)length;
            frame[1] = (byte)(length >> 8);
            frame[2] = (byte)(length >> 16);
            frame[3] = (byte)(length >> 24);
            Buffer.BlockCopy(data, 0, frame, 4, length);
            lock (_sendLock)
            {
                if (!IsOpen)
                    return false;
                try
                {
                    for (var offset = 0; offset < frame.Length;)
                        offset += _socket.Send(frame, offset, frame.Length - offset, SocketFlags.None);
                    return true;
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return false;
                }
            }
        }

        /// <summary>Reads packs on a thread of its own until the connection ends, one OnReceive per pack.</summary>
        public void StartReceiving()
        {
            // Each connection reads on a thread of its own here, so its OnReceive handlers run on
            // that thread, one pack at a time. HP-Socket instead serves all connections from a
            // shared pool of worker threads.
            new Thread(ReceiveLoop) { IsBackground = true, Name = "HPSocket receive" }.Start();
        }

        private void ReceiveLoop()
        {
            var operation = SocketOperation.Close;
            var errorCode = 0;
            try
            {
                var header = new byte[4];
                while (ReadExactly(header))
                {
                    // Here the four header bytes are the whole length, with no flag bits and no
                    // size limit. In HP-Socket's pack mode, the top bits of the header hold the
                    // PackHeaderFlag, and a pack above MaxPackSize ends the connection.
                    var length = header[0] | header[1] << 8 | header[2] << 16 | header[3] << 24;
                    var data = new byte[Math.Max(length, 0)];
                    if (length < 0 || !ReadExactly(data))
                        break;
                    if (_onReceive(data) == HandleResult.Error)
                    {
                        operation = SocketOperation.Receive;
                        break;
                    }
                }
            }
            catch (SocketException e)
            {
                operation = SocketOperation.Receive;
                errorCode = e.ErrorCode;
            }
            catch (ObjectDisposedException)
            {
            }
            Close(operation, errorCode);
        }

        private bool ReadExactly(byte[] buffer)
        {
            for (var offset = 0; offset < buffer.Length;)
            {
                var read = _socket.Receive(buffer, offset, buffer.Length - offset, SocketFlags.None);
                if (read <= 0)
                    return false;
                offset += read;
            }
            return true;
        }

        /// <summary>Closes the socket once; only that first call reports the close.</summary>
        public bool Close(SocketOperation operation, int errorCode)
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return false;
            try
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
            _socket.Close();
            _onClosed(this, operation, errorCode);
            return true;
        }

        internal static IPAddress Resolve(string address)
        {
            if (IPAddress.TryParse(address, out var ip))
                return ip;
            return Dns.GetHostAddresses(address).First(a => a.AddressFamily == AddressFamily.InterNetwork);
        }

        /// <summary>Calls every handler of an event; the result is Error when any handler says so or throws.</summary>
        internal static HandleResult Raise<T>(T handlers, Func<T, HandleResult> call) where T : Delegate
        {
            var result = HandleResult.Ok;
            if (handlers == null)
                return result;
            foreach (T handler in handlers.GetInvocationList())
            {
                try
                {
                    if (call(handler) == HandleResult.Error)
                        result = HandleResult.Error;
                }
                catch (Exception)
                {
                    result = HandleResult.Error;
                }
            }
            return result;
        }
    }
}
