/*
 * Client end of a packet connection to a server, built on an HPSocket TcpPackClient. SendMessage
 * serializes a message and splits it into chunks, each with a two-byte header. OnReceive uses
 * those headers to join the chunks back into one buffer before deserializing it. Reply messages go
 * to a pipe keyed by session id, where SendWait and ReplyWait register before sending; all other
 * messages raise MessageReceived. Connect and close events raise StatusChanged and can start a
 * reconnect loop when AutoReconnect is set.
 */
using HPSocket;
using HPSocket.Tcp;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SysaLix.Briterio.Network.ClientSide
{
    public sealed class Client2ServerConnection : IDisposable
    {
        /// <summary>
        /// Both the send path and the receive path lock on this client object. The chunks of one
        /// outgoing message therefore never interleave with another send, and reassembly handles
        /// one pack at a time.
        /// </summary>
        private readonly TcpPackClient _tcpPackClient = new TcpPackClient();
        private readonly MessagePipe _incomingMessagePipe = new MessagePipe();
        /// <summary>
        /// Updated from the send and receive callbacks and read through BytesSent and
        /// BytesReceived.
        /// </summary>
        private long _bytesSent = 0;
        private long _bytesReceived = 0;
        /// <summary>
        /// Set on connect and cleared by Disconnect and Dispose. The reconnect loop in
        /// OnStatusChanged only keeps running while this stays true.
        /// </summary>
        private bool _lastConnected;
        /// <summary>
        /// Last session id handed out by SendWait. It is incremented atomically, so the first id is
        /// 1.
        /// </summary>
        private long _sessionId;

        /// <summary>
        /// Write position in _receiveBuffer. It is reset when a first chunk arrives or when a
        /// payload would overflow the buffer.
        /// </summary>
        private int _receiveBufferIndex = 0;
        /// <summary>
        /// Payload room per chunk, which is a full pack minus the two header bytes.
        /// </summary>
        private readonly int _sendBufferLength = Const.MaxPackSize - 2;
        private readonly byte[] _sendBuffer = new byte[Const.MaxPackSize];
        private readonly byte[] _receiveBuffer = new byte[1024 * 1024 * 1024];
        private readonly object _lockObj = new object();
        private readonly IMessageSerializer _serializer;
        public Client2ServerConnection(IMessageSerializer serializer)
        {
            _serializer = serializer;
            _tcpPackClient.Async = false;
            _tcpPackClient.OnConnect += OnConnect;
            _tcpPackClient.OnReceive += OnReceive;
            _tcpPackClient.OnClose += OnClose;
            _tcpPackClient.OnSend += OnSend;
        }
        public Client2ServerConnection(string address, ushort port, IMessageSerializer serializer)
            : this(serializer)
        {
            _tcpPackClient.Address = address;
            _tcpPackClient.Port = port;
        }

        public bool AutoReconnect { get; set; }

        /// <summary>
        /// Joins one message from its chunks. As written by SendMessage, header byte 0 is the index
        /// of the last chunk and byte 1 is the index of this chunk.
        /// </summary>
        private HandleResult OnReceive(IClient sender, byte[] data)
        {
            lock (_tcpPackClient)
            {
                _bytesReceived += data.Length;

                if (data == null || data.Length < 2)
                    return HandleResult.Error;

                // A chunk with index 0 starts a new message and discards any partial one left in
                // the buffer.
                if (data[1] == 0) _receiveBufferIndex = 0;

                // A payload that does not fit after the bytes already buffered drops the partial
                // message and reports an error.
                if (data.Length - 2 > _receiveBuffer.Length - _receiveBufferIndex)
                {
                    _receiveBufferIndex = 0;
                    return HandleResult.Error;
                }

                Buffer.BlockCopy(data, 2, _receiveBuffer, _receiveBufferIndex, data.Length - 2);
                _receiveBufferIndex += data.Length - 2;

                // More chunks are expected until this chunk's index equals the last index.
                if (data[0] != data[1])
                    return HandleResult.Ok;

                try
                {
                    // Everything from 0 up to _receiveBufferIndex is one serialized message.
                    if (!_serializer.Deserialize(_receiveBuffer, 0, _receiveBufferIndex, out var message))
                        return HandleResult.Error;

                    return OnMessageReceived(message) ? HandleResult.Ok : HandleResult.Error;
                }
                catch (Exception e)
                {
                    return HandleResult.Error;
                }
            }
        }
        private HandleResult OnSend(IClient sender, byte[] data)
        {
            _bytesSent += data.Length;
            return HandleResult.Ok;
        }

        private HandleResult OnClose(IClient sender, SocketOperation socketOperation, int errorCode)
        {
            OnStatusChanged();
            return HandleResult.Ok;
        }

        private HandleResult OnConnect(IClient sender)
        {
            _lastConnected = true;
            OnStatusChanged();
            return HandleResult.Ok;
        }

        /// <summary>
        /// Replies go to the pipe where SendWait or ReplyWait waits by session id. Everything else
        /// goes to MessageReceived subscribers, and both paths report success.
        /// </summary>
        private bool OnMessageReceived(IMessage e)
        {
            if (e is IReplyMessage message)
            {
                _incomingMessagePipe.Push(message);
                return true;
            }
            MessageReceived?.Invoke(this, e);
            return true;
        }

        public bool SendMessage(IMessage message)
        {
            if (!_serializer.Serialize(message, out var buffer))
                return false;

            lock (_tcpPackClient)
            {
                var sendBuffer = new byte[_sendBufferLength + 2];//2字节用来保存序号 待发送和已发送的序号
                int msgLength = sendBuffer.Length - 2;
                // Header byte 0 holds the last chunk index. With msgLength 1000, a 2500-byte
                // buffer gives 2, so chunks 0, 1 and 2 carry 1000, 1000 and 500 bytes. A 2000-byte
                // buffer also gives 2, and its chunk 2 is a header with no payload.
                sendBuffer[0] = (byte)((buffer.Length / msgLength));
                // srcOffset counts the bytes still to send, and bufferOffset is where the next
                // chunk is read from.
                int srcOffset = buffer.Length;
                int bufferOffset = 0;
                for (byte i = 0; i < sendBuffer[0] + 1; i++)
                {
                    sendBuffer[1] = i;

                    int length = srcOffset > msgLength ? msgLength : srcOffset;
                    Buffer.BlockCopy(buffer, bufferOffset, sendBuffer, 2, length);
                    srcOffset -= length;
                    bufferOffset += length;
                    // The same buffer is reused for every chunk, and only its first length + 2
                    // bytes are sent. A failed chunk abandons the rest of the message.
                    if (!_tcpPackClient.Send(sendBuffer, length + 2))
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// 发送消息并等待回复
        /// </summary>
        /// <param name="message">需要发送的消息</param>
        /// <returns>等待对象</returns>
        public WaitReplyHandle SendWait(ISessionMessage message)
        {
            // The wait is registered with the pipe before sending, so a reply that arrives during
            // SendMessage already has a waiter. If the send fails, the wait is cancelled but the
            // handle is still returned. If the send throws, the wait is cancelled and the
            // exception rethrown.
            message.SessionId = Interlocked.Increment(ref _sessionId);
            var result = _incomingMessagePipe.WaitMessage(message.SessionId);
            try
            {
                if (!SendMessage(message))
                    _incomingMessagePipe.CancelWait(message.SessionId);

                return result;
            }
            catch
            {
                _incomingMessagePipe.CancelWait(message.SessionId);
                throw;
            }
        }

        /// <summary>
        /// 回复响应消息
        /// </summary>
        public bool Reply(long sessionId, IReplyMessage message)
        {
            message.SessionId = sessionId;
            return SendMessage(message);
        }
        /// <summary>
        /// 回复消息并等待
        /// </summary>
        /// <param name="sessionId">服务器通知消息中的SessionId</param>
        /// <param name="message">回复消息</param>
        public WaitReplyHandle ReplyWait(long sessionId, ISessionMessage message)
        {
            // Reuses the session id from the server's message rather than taking a new one, so the
            // answer is matched on that id.
            message.SessionId = sessionId;
            var result = _incomingMessagePipe.WaitMessage(message.SessionId);
            try
            {
                if (!SendMessage(message))
                    _incomingMessagePipe.CancelWait(message.SessionId);

                return result;
            }
            catch
            {
                _incomingMessagePipe.CancelWait(message.SessionId);
                throw;
            }
        }
        public bool IsConnected => _tcpPackClient.IsConnected;
        public bool IsDisposed { get; private set; }
        public long BytesSent => _bytesSent;
        public long BytesReceived => _bytesReceived;
        public string Address
        {
            get => _tcpPackClient.Address;
            set => _tcpPackClient.Address = value;
        }
        public ushort Port
        {
            get => _tcpPackClient.Port;
            set => _tcpPackClient.Port = value;
        }

        /// <summary>
        /// 当客户端收到服务器非响应消息时发生
        /// </summary>
        public event EventHandler<IMessage> MessageReceived;

        /// <summary>
        /// 当客户端状态发生改变时发生
        /// </summary>
        public event EventHandler StatusChanged;

        private void OnStatusChanged()
        {
            try
            {
                // Reconnects only after a drop from a connected state. Disconnect and Dispose
                // clear _lastConnected, so a deliberate stop does not retry. The loop retries
                // every 2 s until Connect succeeds or _lastConnected is cleared.
                if (!IsConnected && _lastConnected && AutoReconnect)
                {
                    Task.Run(() =>
                    {
                        while (Volatile.Read(ref _lastConnected) && !Connect())
                        {
                            Thread.Sleep(2000);
                        }
                    });
                }
                // StatusChanged is raised after any reconnect task has been started. Exceptions
                // from handlers or from starting the task are caught and written to the console.
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        /// <summary>
        /// Returns the client's Connect result. The reconnect loop calls this every 2 s until it
        /// returns true.
        /// </summary>
        public bool Connect()
        {
            _tcpPackClient.Address = Address;
            _tcpPackClient.Port = Port;
            return _tcpPackClient.Connect();
        }
        public void Disconnect()
        {
            // Cleared before stopping, so the close event that follows does not start a reconnect.
            _lastConnected = false;
            _tcpPackClient.Stop();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // Cleared so a running reconnect loop exits at its next check.
            _lastConnected = false;
            _tcpPackClient.Dispose();
        }
        ~Client2ServerConnection()
        {
            Dispose(false);
        }
    }
}
