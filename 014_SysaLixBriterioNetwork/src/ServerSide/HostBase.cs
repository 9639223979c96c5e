/*
 * Base for a packet TCP server built on an HPSocket TcpPackServer, keeping one
 * Server2ClientConnection per connection id. On accept, a connection is created and registered; on
 * handshake, it is queued. A long-running background loop dequeues connections and asks the
 * derived class, through OnCreateClient, to build a client for each. Received packs go to the
 * matching connection's ProcessPack, and on close the entry is removed and ClientDisconnected is
 * raised. Queued connections are only processed after Start, because Start launches the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using HPSocket;
using HPSocket.Tcp;

namespace SysaLix.Briterio.Network.ServerSide
{
    public abstract class HostBase<TClient> : IDisposable
    {
        private readonly TcpPackServer _tcpPackServer = new TcpPackServer();
        /// <summary>
        /// Keyed by connection id. Entries are added on accept and removed on close.
        /// </summary>
        private readonly ConcurrentDictionary<IntPtr, Server2ClientConnection> _connections = new ConcurrentDictionary<IntPtr, Server2ClientConnection>();
        private readonly IMessageSerializer _messageSerializer;
        private long _bytesSent;
        private long _bytesReceived;
        /// <summary>
        /// Handshaken connections waiting for OnCreateClient on the background loop.
        /// </summary>
        private readonly ConcurrentQueue<Server2ClientConnection> _queue = new ConcurrentQueue<Server2ClientConnection>();
        private CancellationTokenSource _cts;
        private Task _task = Task.CompletedTask;

        /// <summary>
        /// Called on the background loop for each handshaken connection. Returning false
        /// disconnects that connection; returning true raises ClientConnected with the client.
        /// </summary>
        protected abstract bool OnCreateClient(Server2ClientConnection connection, out TClient client);

        protected HostBase(IMessageSerializer messageSerializer)
        {
            _messageSerializer = messageSerializer;
            _tcpPackServer.OnAccept += ServerOnAccept;
            _tcpPackServer.OnHandShake += ServerOnHandShake;
            _tcpPackServer.OnClose += ServerOnClose;
            _tcpPackServer.OnReceive += ServerOnReceive;
            _tcpPackServer.OnShutdown += ServerOnShutdown;
            _tcpPackServer.OnSend += ServerOnSend;
        }
        /// <summary>
        /// While the queue is empty this polls every 100 ms. It polls the token it was started
        /// with, so an earlier loop ends when Start replaces the source.
        /// </summary>
        private void Action(CancellationToken token)
        {
            // All dequeued connections are handled on this one thread, so OnCreateClient and
            // ClientConnected handlers run in handshake order.
            while (!token.IsCancellationRequested)
            {
                if (!_queue.TryDequeue(out var connection))
                {
                    Thread.Sleep(100);
                    continue;
                }
                if (!OnCreateClient(connection, out var client))
                {
                    connection.Disconnect();
                }
                else
                {
                    OnClientConnected(client);
                }
            }
        }
        protected HostBase(string address, ushort port, IMessageSerializer messageSerializer)
            : this(messageSerializer)
        {
            _tcpPackServer.Address = address;
            _tcpPackServer.Port = port;
        }
        public virtual string Address
        {
            get => _tcpPackServer.Address;
            set => _tcpPackServer.Address = value;
        }
        public virtual ushort Port
        {
            get => _tcpPackServer.Port;
            set => _tcpPackServer.Port = value;
        }

        public bool HasStarted => _tcpPackServer.HasStarted;

        /// <summary>
        /// Cancels and disposes the source of any earlier loop. It then starts a new loop with a
        /// fresh token before starting the server, so connections queued by handshake have a
        /// consumer.
        /// </summary>
        public virtual bool Start()
        {
            _cts?.Cancel();
            _cts?.Dispose();

            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            _task = Task.Factory.StartNew(() => Action(token), TaskCreationOptions.LongRunning);
            return _tcpPackServer.Start();
        }
        /// <summary>
        /// Only stops the server. The background loop keeps polling until Start or Dispose cancels
        /// its token.
        /// </summary>
        public virtual bool Stop()
        {
            return _tcpPackServer.Stop();
        }
        /// <summary>
        /// If the connection id is already present, the existing entry is kept and the new
        /// connection is ignored.
        /// </summary>
        protected virtual HandleResult ServerOnAccept(IServer sender, IntPtr connId, IntPtr client)
        {
            var connection = new Server2ClientConnection(sender, connId, _messageSerializer);
            return _connections.TryAdd(connId, connection) ? HandleResult.Ok : HandleResult.Ignore;
        }
        /// <summary>
        /// Connections that were not registered at accept are ignored here and never reach
        /// OnCreateClient.
        /// </summary>
        private HandleResult ServerOnHandShake(IServer sender, IntPtr connId)
        {
            if (!_connections.TryGetValue(connId, out var connection))
                return HandleResult.Ignore;
            _queue.Enqueue(connection);
            return HandleResult.Ok;
        }
        protected virtual HandleResult ServerOnSend(IServer sender, IntPtr connId, byte[] data)
        {
            // Counted for every send on every connection.
            _bytesSent += data.Length;
            return HandleResult.Ok;
        }
        protected virtual HandleResult ServerOnShutdown(IServer sender)
        {
            return HandleResult.Ok;
        }
        /// <summary>
        /// Bytes are counted even for unknown ids, which are acknowledged without being processed.
        /// An exception from ProcessPack makes this return Error for that connection.
        /// </summary>
        protected virtual HandleResult ServerOnReceive(IServer sender, IntPtr connId, byte[] data)
        {
            _bytesReceived += data.Length;
            if (!_connections.TryGetValue(connId, out var connection))
            {
                return HandleResult.Ok;
            }
            try
            {
                connection.ProcessPack(data);
                return HandleResult.Ok;
            }
            catch (Exception e)
            {
                return HandleResult.Error;
            }
        }

        protected virtual HandleResult ServerOnClose(IServer sender, IntPtr connId, SocketOperation socketOperation, int errorCode)
        {
            // ClientDisconnected is raised only when this call removed the entry. An id that
            // closes twice, or was never registered, raises nothing.
            if (_connections.TryRemove(connId, out _))
            {
                OnClientDisconnected(connId);
            }
            return HandleResult.Ok;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs only once. Handlers are detached before the server is disposed, and then the loop's
        /// token is cancelled so the loop exits at its next check.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            _tcpPackServer.OnAccept -= ServerOnAccept;
            _tcpPackServer.OnClose -= ServerOnClose;
            _tcpPackServer.OnReceive -= ServerOnReceive;
            _tcpPackServer.OnShutdown -= ServerOnShutdown;
            _tcpPackServer.OnSend -= ServerOnSend;
            _tcpPackServer.OnHandShake -= ServerOnHandShake;
            _tcpPackServer.Dispose();
            _cts?.Cancel();
            IsDisposed = true;
        }

        public bool IsDisposed { get; protected set; }

        public event EventHandler<TClient> ClientConnected;

        protected virtual void OnClientConnected(TClient e)
        {
            ClientConnected?.Invoke(this, e);
        }

        public event EventHandler<IntPtr> ClientDisconnected;

        protected virtual void OnClientDisconnected(IntPtr connId)
        {
            ClientDisconnected?.Invoke(this, connId);
        }

        public long BytesSent => _bytesSent;
        public long BytesReceived => _bytesReceived;
        public bool Wait(int milliseconds) => _tcpPackServer.Wait(milliseconds);
        ~HostBase()
        {
            Dispose(false);
        }
    }
}
