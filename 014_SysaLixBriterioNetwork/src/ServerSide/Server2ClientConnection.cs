/*
 * Wraps one client connection on an HP-Socket server. Outgoing messages are serialized, split into
 * fragments with a two-byte header and sent. Incoming fragments fed to ProcessPack are reassembled
 * and deserialized. Replies go to a MessagePipe that wakes the matching SendWait or ReplyWait
 * handle, and other messages are raised through MessageReceived.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

using HPSocket;

namespace SysaLix.Briterio.Network.ServerSide;

public sealed class Server2ClientConnection : IDisposable
{
    private readonly IMessageSerializer _serializer;
    private readonly IServer _server;
    private readonly IntPtr _connectionId;

    public ushort RemotePort { get; }
    public string ClientAddress { get; }
    public bool IsDisposed { get; private set; }
    public IntPtr ConnId => _connectionId;

    private readonly byte[] _receiveBuffer = new byte[Const.ReceiveBufferSize];
    private readonly MessagePipe _incomingMessagePipe = new MessagePipe();

    private int _receiveBufferIndex = 0;  // 下一个包存储的起始位置

    /// <summary>
    /// Counter for outgoing session ids, advanced with Interlocked; the first id used is 1.
    /// </summary>
    private int _sessionId = 0;

    internal Server2ClientConnection(IServer server, IntPtr connectionId, IMessageSerializer serializer)
    {
        _server = server;
        _connectionId = connectionId;
        _serializer = serializer;

        _server.OnClose += ServerOnOnClose;

        if (server.GetRemoteAddress(connectionId, out var remoteAddress, out var remotePort))
        {
            ClientAddress = remoteAddress;
            RemotePort = remotePort;
        }
    }

    HandleResult ServerOnOnClose(IServer sender, IntPtr connId, SocketOperation socketoperation, int errorcode)
    {
        // The server raises OnClose for every connection, so only this connection's id triggers
        // Disconnected.
        if (connId == _connectionId)
            OnDisconnected();
        return HandleResult.Ok;
    }

    internal void ProcessPack(byte[] data)
    {
        if (data == null || data.Length < 2)
            return;

        // Fragment index 0 starts a new message and discards any partial one.
        if (data[1] == 0)
            _receiveBufferIndex = 0;

        var payloadLength = data.Length - 2;
        if (payloadLength > _receiveBuffer.Length - _receiveBufferIndex)
        {
            // A fragment that would overflow the 32 MiB buffer drops the partial message.
            _receiveBufferIndex = 0;
            return;
        }

        //添加到接收缓冲区
        Buffer.BlockCopy(data, 2, _receiveBuffer, _receiveBufferIndex, payloadLength);
        _receiveBufferIndex += payloadLength;

        //最后一个包，反序列化
        if (data[0] == data[1])
        {
            if (_receiveBufferIndex < 1)
            {
                return;
            }
            // Deserialization reads from offset 0, where the first fragment's payload, and so the
            // type id, begins.
            if (!_serializer.Deserialize(_receiveBuffer, 0, _receiveBufferIndex, out var message))
            {
                return;
            }
            OnMessageReceived(message);
        }
    }

    private void OnMessageReceived(IMessage e)
    {
        switch (e)
        {
            case IReplyMessage reply:
                _incomingMessagePipe.Push(reply);
                break;
            default:
                MessageReceived?.Invoke(this, e);
                break;
        }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    private bool Send<T>(T message)  where T : IMessage
    {
        if (message is ISessionMessage request)
            request.SessionId = Interlocked.Increment(ref _sessionId);

        return SendMessage(message);
    }

    public void Disconnect()
    {
        if (!_server.HasStarted)
            return;
        _server.Disconnect(_connectionId, true);
    }

    private void OnDisconnected()
    {
        Disconnected?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<IMessage> MessageReceived;
    public event EventHandler Disconnected;

    [MethodImpl(MethodImplOptions.Synchronized)]
    public bool SendMessage(IMessage message)
    {
        if (!_serializer.Serialize(message, out var data))
        {
            return false;
        }

        var sendData = new byte[Const.MaxPackSize];
        var dataLen = sendData.Length - 2;
        // Byte 0 is the last fragment index and byte 1 the current one, and each fragment carries
        // up to 204,798 payload bytes. For 500,000 bytes, 500000 / 204798 = 2, so fragments of
        // 204,798, 204,798 and 90,404 bytes are sent. An exact multiple ends with a header-only
        // fragment.
        sendData[0] = (byte)(data.Length / dataLen);
        var totalLen = data.Length;
        var bufferIndex = 0;
        for (byte i = 0; i < sendData[0] + 1; i++)
        {
            sendData[1] = i;
            var lastCount = totalLen > dataLen ? dataLen : totalLen;
            Buffer.BlockCopy(data, bufferIndex, sendData, 2, lastCount);
            totalLen -= lastCount;
            bufferIndex += lastCount;
            // Only lastCount + 2 bytes of the reused buffer are sent, so bytes left from a longer
            // earlier fragment are not transmitted.
            if (!_server.Send(_connectionId, sendData, lastCount + 2))
                return false;
        }

        return true;
    }

    public WaitReplyHandle SendWait(ISessionMessage message)
    {
        message.SessionId = Interlocked.Increment(ref _sessionId);
        // The waiter is registered before sending so a reply that arrives at once is not lost.
        var handle = _incomingMessagePipe.WaitMessage(message.SessionId);
        try
        {
            // On send failure the handle is disposed and marked canceled but still returned, so
            // its Wait returns false at once.
            if (!SendMessage(message))
                _incomingMessagePipe.CancelWait(message.SessionId);
            return handle;
        }
        catch
        {
            _incomingMessagePipe.CancelWait(message.SessionId);
            throw;
        }
    }

    public bool Reply(long sessionId, IReplyMessage message)
    {
        message.SessionId = sessionId;
        return SendMessage(message);
    }

    public WaitReplyHandle ReplyWait(long sessionId, ISessionMessage message)
    {

        message.SessionId = sessionId;
        // The caller's session id is reused, so WaitMessage returns null if a wait for that id is
        // already pending.
        var handle = _incomingMessagePipe.WaitMessage(message.SessionId);
        try
        {
            if (!SendMessage(message))
                _incomingMessagePipe.CancelWait(message.SessionId);
            return handle;
        }
        catch
        {
            _incomingMessagePipe.CancelWait(message.SessionId);
            throw;
        }
    }

    public void Dispose()
    {
        if (IsDisposed) return;
        // Unhooking OnClose stops the server from holding this object and raising Disconnected
        // after disposal; disposing the pipe disposes every pending reply handle.
        _server.OnClose -= ServerOnOnClose;
        _incomingMessagePipe.Dispose();
        IsDisposed = true;
    }
}
