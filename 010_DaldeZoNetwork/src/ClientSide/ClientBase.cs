/*
 * Runs a TCP client on HPSocket's pack client that sends and receives whole messages. SendMessage
 * serializes a message and SendData splits it into chunks, each with a two-byte header. OnReceive
 * collects incoming chunks in a buffer and hands the deserialized message to the subclass's
 * OnMessage. The constructor wires the socket's connect, receive, close and send events to these
 * handlers, so they run on the socket's callbacks. Connect and close both go through
 * OnStatusChanged, which raises StatusChanged and, with AutoReconnect on, starts a retry loop
 * after an established connection is lost; the _lastConnected flag is shared by that loop,
 * OnConnect, Disconnect and Dispose.
 */
using System;
using HPSocket;
using HPSocket.Tcp;

namespace DaldeZo.Network.ClientSide
{
    public abstract class ClientBase : IDisposable
    {
        protected readonly TcpPackClient TcpPackClient = new TcpPackClient();
        private long _bytesSent = 0;
        public bool AutoReconnect { get; set; }
        public bool IsConnected => TcpPackClient.IsConnected;

        public bool IsDisposed { get; protected set; }

        #region Properties

        public long BytesSent => _bytesSent;

        /// <summary>
        /// Counted before any check in OnReceive, so it includes header bytes and packs that are
        /// later rejected.
        /// </summary>
        public long BytesReceived => _bytesReceived;

        #endregion Properties
        
        public virtual String Address
        {
            get => TcpPackClient.Address;
            set => TcpPackClient.Address = value;
        }

        public virtual UInt16 Port
        {
            get => TcpPackClient.Port;
            set => TcpPackClient.Port = value;
        }

        public IMessageSerializer Serializer { get; }

        #region Constructors

        protected ClientBase(IMessageSerializer serializer)
        {
            Serializer = serializer;
            // Connect runs in synchronous mode, so the bool it returns can be tested directly by
            // the reconnect loop in OnStatusChanged.
            TcpPackClient.Async = false;
            TcpPackClient.OnConnect += OnConnect;
            TcpPackClient.OnReceive += OnReceive;
            TcpPackClient.OnClose += OnClose;
            TcpPackClient.OnSend += OnSend;
        }

        protected ClientBase(string address, ushort port, IMessageSerializer serializer) : this(serializer)
        {
            TcpPackClient.Address = address;
            TcpPackClient.Port = port;
        }

        #endregion Constructors

        #region 接收数据
        
        private long _bytesReceived = 0;
        /// <summary>
        /// One send buffer is reused for every chunk of every message, which is why SendData holds
        /// _lockObj for the whole message; each chunk carries at most MaxPackSize - 2 = 204,798
        /// payload bytes after the header.
        /// </summary>
        private readonly byte[] _sendBuffer = new byte[Const.MaxPackSize];
        private readonly int _sendBufferLength = Const.MaxPackSize - 2;
        /// <summary>
        /// Write position in _receiveBuffer, that is, how many payload bytes of the current message
        /// have been collected so far.
        /// </summary>
        private int _receiveBufferIndex = 0;
        private readonly byte[] _receiveBuffer = new byte[1024 * 1024 * 1024];
        private readonly object _lockObj = new object();
        /// <summary>
        /// Header byte 0 is the index of the last chunk and byte 1 the index of the current one.
        /// Example: a 500,000-byte message gives 500000 / 204798 = 2, so three chunks of 204,798,
        /// 204,798 and 90,404 bytes go out with headers (2,0), (2,1), (2,2). An exact multiple such
        /// as 204,798 bytes ends with a chunk that has no payload, and an empty message is one
        /// 2-byte pack. Because the header is one byte, a message must be shorter than 256 ×
        /// 204,798 = 52,428,288 bytes.
        /// </summary>
        protected virtual bool SendData(byte[] data)
        {
            lock (_lockObj)
            {
                _sendBuffer[0] = (byte) (data.Length / _sendBufferLength);
                var total = data.Length;
                var readIndex = 0;
                for (byte i = 0; i < _sendBuffer[0] + 1; i++)
                {
                    _sendBuffer[1] = i;
                    var count = total > _sendBufferLength ? _sendBufferLength : total;
                    Buffer.BlockCopy(data, readIndex, _sendBuffer, 2, count);
                    total -= count;
                    readIndex += count;
                    // Returns false as soon as a chunk fails; chunks already sent stay sent, and
                    // the receiver holds the partial message until its next chunk 0 resets it.
                    if (!TcpPackClient.Send(_sendBuffer, count + 2))
                        return false;
                }

                return true;
            }
        }

        /// <summary>收到数据处理</summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual HandleResult OnReceive(IClient sender, byte[] data)
        {
            // Locks the socket object rather than _lockObj, so receiving does not wait for a send
            // in progress.
            lock (TcpPackClient)
            {
                _bytesReceived += data.Length;
                
                // A pack shorter than the header is rejected; a chunk with index 0, checked next,
                // starts a new message and drops any partial one.
                if (data.Length < 2)
                    return HandleResult.Error;
                //第一个包
                if (data[1] == 0)
                    _receiveBufferIndex = 0;
                var length = data.Length - 2;
                // Payload that would overrun the buffer discards the partial message and fails
                // this pack.
                if (length > _receiveBuffer.Length - _receiveBufferIndex)
                {
                    _receiveBufferIndex = 0;
                    return HandleResult.Error;
                }
                //取出实际数据
                Buffer.BlockCopy(data, 2, _receiveBuffer, _receiveBufferIndex, length);
                _receiveBufferIndex += length; //走指针
                //最后一个包
                if (data[0] == data[1])
                {
                    // Equal header bytes mark the last chunk, so the whole span collected from
                    // offset 0 is deserialized; the write position stays where it is until the
                    // next chunk 0 resets it.
                    try
                    {
                        var message = Serializer.Deserialize(_receiveBuffer, 0, _receiveBufferIndex);

                        OnMessage(message);
                        return HandleResult.Ok;
                    }
                    catch
                    {
                        // Exceptions from the serializer or from OnMessage become an Error result
                        // for the socket.
                        return HandleResult.Error;
                    }
                }
                // A middle chunk is accepted and waits for the rest of its message.
                return HandleResult.Ok;
            }
        }

        /// <summary>已发送数据</summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        protected HandleResult OnSend(IClient sender, byte[] data)
        {
            _bytesSent += data.Length;
            
            return HandleResult.Ok;
        }

        /// <summary>连接关闭后处理</summary>
        /// <param name="sender"></param>
        /// <param name="socketOperation"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        protected virtual HandleResult OnClose(IClient sender, SocketOperation socketOperation, int errorCode)
        {
            OnStatusChanged();
            return HandleResult.Ok;
        }

        private bool _lastConnected;
        /// <summary>成功连接到服务器后的处理</summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        protected virtual HandleResult OnConnect(IClient sender)
        {
            // Records that a connection was established, which OnStatusChanged requires before it
            // will reconnect after a close.
            _lastConnected = true;
            OnStatusChanged();
            return HandleResult.Ok;
        }

        public event EventHandler StatusChanged;

        protected virtual void OnStatusChanged()
        {
            try
            {
                // Reconnects only when the socket is down, a connection had succeeded and
                // AutoReconnect is set; a first Connect that fails never starts the loop.
                if (!IsConnected && _lastConnected && AutoReconnect)
                {
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        // Retries every two seconds until Connect succeeds or Disconnect or
                        // Dispose clears _lastConnected; Volatile.Read makes the cleared flag
                        // visible to this thread.
                        while (System.Threading.Volatile.Read(ref _lastConnected) && !Connect())
                        {
                            System.Threading.Thread.Sleep(2000);
                        }
                    });
                }
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                // Exceptions from StatusChanged subscribers are written to the console and not
                // passed back to the socket callback.
                Console.WriteLine(e);
            }
        }
        #endregion

        #region Public Send Message Functions

        /// <summary>
        ///     发送消息
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool SendMessage(IMessage message)
        {
            
            // Serialization runs outside the send lock; only the chunked write in SendData is
            // serialized across threads.
            var data = Serializer.Serialize(message);
            return SendData(data);
        }

        #endregion Public Send Message Functions

        protected abstract bool OnMessage(IMessage message);

        #region Function

        public virtual bool Connect()
        {
            TcpPackClient.Address = Address;
            TcpPackClient.Port = Port;
            return TcpPackClient.Connect();
        }

        public virtual void Disconnect()
        {
            // Cleared before Stop, so the close this causes does not start a reconnect loop, and
            // any running loop exits at its next check.
            _lastConnected = false;
            TcpPackClient.Stop();
        }

        #endregion Function

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cleared for the same reason as in Disconnect, so disposal does not trigger
            // reconnecting.
            _lastConnected = false;
            TcpPackClient.Dispose();
        }

        ~ClientBase()
        {
            Dispose(false);
        }

        #endregion
    }
}
