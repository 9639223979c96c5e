/*
 * Holds the server's state for one connection and uses the same chunked format as the client.
 * ProcessPack collects incoming chunks framed by the two-byte header and passes each completed
 * message to the subclass's ProcessMessage. SendMessage splits outgoing messages into chunks and
 * sends them through the server on ConnectionId. The host calls ProcessPack for every received
 * pack and OnDisconnected when the connection closes, and exceptions thrown here reach the host.
 * Dispose disconnects the connection once.
 */
using System;
using System.IO;
using HPSocket;

namespace DaldeZo.Network.ServerSide
{
    public abstract class ClientContextBase : IDisposable
    {
        public abstract void ProcessMessage(IMessage message);

        public IMessageSerializer Serializer { get; }
        public IServer Server { get; }
        public IntPtr ConnectionId { get; }
        public IntPtr ClientId { get; }
        private int _receiveBufferIndex = 0;
        /// <summary>
        /// Reassembly buffer of 32 MiB (33,554,432 bytes), so a single incoming message larger than
        /// that is rejected; _receiveBufferIndex counts the bytes collected so far.
        /// </summary>
        private readonly byte[] _receiveBuffer = new byte[Const.ReceiveBufferSize];

        public event EventHandler Closed;

        protected virtual void OnClosed()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }


        protected ClientContextBase(IServer server, IntPtr connectionId, IntPtr clientId, IMessageSerializer serializer)
        {
            Server = server;
            ConnectionId = connectionId;
            ClientId = clientId;
            Serializer = serializer;
        }

        /// <summary>
        /// Throws InvalidDataException for packs shorter than the header, and for payload that
        /// would overrun the buffer, resetting the write position in that case; chunk 0 starts a
        /// new message and the chunk whose index equals byte 0 completes it.
        /// </summary>
        protected internal virtual void ProcessPack(byte[] data)
        {
            if (data == null || data.Length < 2) throw new InvalidDataException("数据包长度不足");
            //第一个包
            if (data[1] == 0) _receiveBufferIndex = 0;
            var length = data.Length - 2;
            if (length > _receiveBuffer.Length - _receiveBufferIndex)
            {
                _receiveBufferIndex = 0;
                throw new InvalidDataException("接收数据超出缓冲区大小");
            }
            //取出实际数据
            Buffer.BlockCopy(data, 2, _receiveBuffer, _receiveBufferIndex, length);
            _receiveBufferIndex += length; //走指针
            //最后一个包
            if (data[0] == data[1])
            {
                // The completed span from offset 0 is deserialized; exceptions from the serializer
                // and from ProcessMessage propagate to the caller.
                var message = Serializer.Deserialize(_receiveBuffer, 0, _receiveBufferIndex);

                ProcessMessage(message);
            }
        }

        /// <summary>
        /// Synchronized locks the instance for the whole call, so chunks of two messages sent to
        /// this connection from different threads never interleave.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected virtual bool SendMessage(IMessage message)
        {
            var data = Serializer.Serialize(message);
            // A fresh buffer for each call; chunking follows the same header rules and size limit
            // as the client's SendData.
            var buf = new byte[Const.MaxPackSize];
            var packDataSize = buf.Length - 2;
            buf[0] = (byte)(data.Length / packDataSize);
            var total = data.Length;
            var readIndex = 0;
            for (byte i = 0; i < buf[0] + 1; i++)
            {
                buf[1] = i;
                var count = total > packDataSize ? packDataSize : total;
                Buffer.BlockCopy(data, readIndex, buf, 2, count);
                total -= count;
                readIndex += count;
                if (!Server.Send(ConnectionId, buf, count + 2))
                    return false;
            }

            return true;
        }

        public virtual void OnDisconnected(SocketOperation socketOperation)
        {
            OnClosed();
        }

        public void Disconnect()
        {
            // Skipped when the server is not running.
            if (!Server.HasStarted) return;
            Server.Disconnect(ConnectionId, true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool IsDisposed { get; private set; }

        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (IsDisposed) return;
            Disconnect();
            IsDisposed = true;
        }

        ~ClientContextBase()
        {
            Dispose(false);
        }
    }
}
