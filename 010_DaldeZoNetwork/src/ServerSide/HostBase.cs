/*
 * Runs a TCP server on HPSocket's pack server and keeps one client context per connection id in a
 * concurrent dictionary shared by the socket callbacks. On accept, the subclass's OnCreateClient
 * builds the context, which is stored and announced through ClientConnected; if it returns null,
 * the connection is disconnected. Each received pack goes to the matching context's ProcessPack.
 * On close, the context is told first, then removed and announced through ClientDisconnected.
 * Start, Stop and Wait pass straight through to the server.
 */
using System;
using System.Collections.Concurrent;
using HPSocket;
using HPSocket.Tcp;

namespace DaldeZo.Network.ServerSide
{
    /// <summary>
    ///     服务端基类
    /// </summary>
    public abstract class HostBase<TClientContext> : IDisposable where TClientContext : ClientContextBase
    {
        public readonly TcpPackServer TcpPackServer = new TcpPackServer();
        /// <summary>
        /// Keyed by connection id; entries are added in ServerOnAccept and removed in
        /// ServerOnClose.
        /// </summary>
        protected readonly ConcurrentDictionary<IntPtr, TClientContext> ClientCollection = new ConcurrentDictionary<IntPtr, TClientContext>();

        #region IServer Members

        public virtual String Address
        {
            get => TcpPackServer.Address;
            set => TcpPackServer.Address = value;
        }

        public virtual UInt16 Port
        {
            get => TcpPackServer.Port;
            set => TcpPackServer.Port = value;
        }

        #endregion IServer Members

        #region Properties

        public bool IsDisposed { get; protected set; }

        #endregion Properties

        #region Constructors

        protected HostBase()
        {
            TcpPackServer.OnAccept += ServerOnAccept;
            TcpPackServer.OnClose += ServerOnClose;
            TcpPackServer.OnReceive += ServerOnReceive;
            TcpPackServer.OnShutdown += ServerOnShutdown;
            TcpPackServer.OnSend += ServerOnSend;
        }

        protected HostBase(string address, ushort port) : this()
        {
            TcpPackServer.Address = address;
            TcpPackServer.Port = port;
        }

        #endregion Constructors
        public bool HasStarted => TcpPackServer.HasStarted;

        #region Functions

        public virtual bool Start() => TcpPackServer.Start();

        public virtual bool Stop() => TcpPackServer.Stop();

        #endregion Functions

        #region Tcp Events

        protected virtual HandleResult ServerOnSend(IServer sender, IntPtr connId, byte[] data) => HandleResult.Ok;

        protected virtual HandleResult ServerOnShutdown(IServer sender) => HandleResult.Ok;

        /// <summary>
        /// Packs for a connection id with no context are accepted and dropped.
        /// </summary>
        protected virtual HandleResult ServerOnReceive(IServer sender, IntPtr connId, byte[] data)
        {
            //所有数据不做处理，交给context由context处理
            if (ClientCollection.TryGetValue(connId, out var context))
            {
                try
                {
                    context.ProcessPack(data);
                }
                catch
                {
                    // Any exception from reassembly or message handling reports Error to the
                    // server for this pack.
                    return HandleResult.Error;
                }
            }

            return HandleResult.Ok;
        }

        protected virtual HandleResult ServerOnClose(IServer sender, IntPtr connId, SocketOperation socketOperation,
            int errorCode)
        {
            //先交给context由context处理
            if (ClientCollection.TryGetValue(connId, out var context))
            {
                // The context sees the disconnect while it is still in the collection; TryRemove
                // then ensures ClientDisconnected is raised at most once per id.
                context.OnDisconnected(socketOperation);
                if (ClientCollection.TryRemove(connId, out context))
                    OnClientDisconnected(context);
            }


            return HandleResult.Ok;
        }

        protected virtual HandleResult ServerOnAccept(IServer sender, IntPtr connId, IntPtr client)
        {
            //交给子类创建
            var context = OnCreateClient(sender, connId, client);
            //创建失败
            if (context == null)
            {
                //在发生 OnConnect 事件之前断开连接
                TcpPackServer.Disconnect(connId, true);
                // The disconnect has already been requested and nothing is added to the
                // collection.
                return HandleResult.Ignore;
            }

            //加入集合
            if (ClientCollection.TryAdd(connId, context))
                OnClientConnected(context);

            // If the id is already present, TryAdd fails, so the new context is not stored and
            // ClientConnected is not raised, yet the accept still returns Ok.
            return HandleResult.Ok;
        }

        #endregion Tcp Events

        #region Abstract Functions

        /// <summary>
        /// Returns the context for a new connection, or null to refuse it.
        /// </summary>
        protected abstract TClientContext OnCreateClient(IServer sender, IntPtr connId, IntPtr client);

        public event EventHandler<TClientContext> ClientConnected;
        protected virtual void OnClientConnected(TClientContext e) => ClientConnected?.Invoke(this, e);

        public event EventHandler<TClientContext> ClientDisconnected;
        protected virtual void OnClientDisconnected(TClientContext e) => ClientDisconnected?.Invoke(this, e);

        #endregion Abstract Functions

        public bool Wait(int milliseconds) => TcpPackServer.Wait(milliseconds);

        #region Dispose

        public void Dispose()
        {

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            // Disposes the server once; later calls return at the check above.
            TcpPackServer?.Dispose();
            IsDisposed = true;
        }
        ~HostBase()
        {
            Dispose(false);
        }
        #endregion
    }
}
