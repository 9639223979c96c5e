/*
 * Wraps a WCF client channel to one endpoint address and tracks its state. Open picks a binding
 * from the address scheme and lets ConfigBinding subscribers adjust it. It then builds a
 * ChannelFactory, opens the channel and routes calls through FaultReportingProxy. Channel events
 * and that proxy both write ChannelState, whose setter raises ChannelStateChanged only on a real
 * change. Close aborts the channel and the factory, and Dispose does the same once and marks the
 * object disposed, after which Open does nothing.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;

namespace DaldeZo.Network.WCF
{
    internal class Channel<T> : IDisposable
    {
        #region Field

        private ChannelState _channelState = ChannelState.None;

        #endregion

        #region Property]

        /// <summary>
        /// 获取或设置通讯超时
        /// </summary>
        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// 获取或设置连接超时
        /// </summary>
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// 获取或设置MaxBufferPoolSize
        /// </summary>
        public long MaxBufferPoolSize { get; set; } = 1 << 30;

        /// <summary>
        /// 获取或设置MaxReceivedMessageSize
        /// </summary>
        public long MaxReceivedMessageSize { get; set; } = 1 << 30;

        /// <summary>
        /// Null when the created proxy does not implement IClientChannel. In that case no events
        /// are hooked and calls bypass FaultReportingProxy.
        /// </summary>
        public IClientChannel Channel1 { get; private set; }
        public T Proxy => _proxy;

        public ChannelState ChannelState
        {
            get => _channelState;
            private set
            {
                // Repeated values are dropped, so subscribers see one event per transition even
                // when several channel events map to the same state.
                if (_channelState == value) return;
                _channelState = value;
                ChannelStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Event

        public event EventHandler<System.ServiceModel.Channels.Binding> ConfigBinding;

        public event EventHandler ChannelStateChanged;

        #endregion

        #region Method

        public Channel(string uri)
        {
            _uri = uri;
        }

        public void Open()
        {
            if (ChannelState == ChannelState.Opened) return;

            if (IsDisposed) return;

            // An unsupported scheme throws here, before the try block, so ChannelState is left
            // unchanged.
            System.ServiceModel.Channels.Binding binding = GetBinding(_uri);

            // Subscribers get the binding object before the factory reads it, so any changes they
            // make reach the channel.
            OnConfigBinding(binding);

            //根据地址和绑定方式创建信道工厂
            _factory = new ChannelFactory<T>(binding, new EndpointAddress(_uri));
            try
            {
                //创建信道
                _proxy = _factory.CreateChannel();

                Channel1 = _proxy as IClientChannel;

                if (Channel1 != null)
                {
                    // Events are hooked before Open so that the Opening and Opened transitions are
                    // seen.
                    RegisterChannelEvents(Channel1);
                    Channel1.Open();
                    // The transparent proxy is cast back to T, so callers that read Proxy get the
                    // wrapper and not the raw channel.
                    _proxy = (T)new FaultReportingProxy(this, _proxy).GetTransparentProxy();
                }
            }
            catch
            {
                // Mono connects while creating the channel; a server that is not there leaves the
                // channel without a state. It is reported as Faulted, as .NET faults a channel
                // that fails to open, so that the next check opens a new one.
                ChannelState = ChannelState.Faulted;
                throw;
            }
        }

        public void Close()
        {
            if (IsDisposed) return;

            // Abort, unlike Close, drops the connection at once instead of waiting up to
            // CommunicationTimeout.
            Channel1?.Abort();
            _factory?.Abort();
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Runs once; later calls return at once.
            if (IsDisposed) return;

            Close();
            IsDisposed = true;
        }
        #endregion

        #region Private Method
        private System.ServiceModel.Channels.Binding GetBinding(string uri)
        {
            if (uri.StartsWith("net.pipe", StringComparison.OrdinalIgnoreCase))
            {
                return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    MaxBufferPoolSize = this.MaxBufferPoolSize,
                    MaxReceivedMessageSize = this.MaxReceivedMessageSize,
                    OpenTimeout = this.ConnectTimeout,
                    CloseTimeout = this.CommunicationTimeout,
                    SendTimeout = this.CommunicationTimeout,
                    ReceiveTimeout = this.CommunicationTimeout
                };

            }
            else if (uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return new BasicHttpBinding(BasicHttpSecurityMode.None)
                {
                    MaxBufferPoolSize = this.MaxBufferPoolSize,
                    MaxReceivedMessageSize = this.MaxReceivedMessageSize,
                    OpenTimeout = this.ConnectTimeout,
                    CloseTimeout = this.CommunicationTimeout,
                    SendTimeout = this.CommunicationTimeout,
                    ReceiveTimeout = this.CommunicationTimeout
                };

            }
            else if (uri.StartsWith("net.tcp", StringComparison.OrdinalIgnoreCase))
            {
                return new NetTcpBinding(SecurityMode.None)
                {
                    MaxBufferPoolSize = this.MaxBufferPoolSize,
                    MaxReceivedMessageSize = this.MaxReceivedMessageSize,
                    OpenTimeout = this.ConnectTimeout,
                    CloseTimeout = this.CommunicationTimeout,
                    SendTimeout = this.CommunicationTimeout,
                    ReceiveTimeout = this.CommunicationTimeout,
                    // Large arrays (thumbnails) fit within MaxReceivedMessageSize only with raised quotas.
                    ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max
                };
            }

            throw new NotSupportedException($"{uri} Not Support");
        }

        private void RegisterChannelEvents(IClientChannel channel)
        {
            channel.Opening += ChannelEventCallback;
            channel.Opened += ChannelEventCallback;
            channel.Closing += ChannelEventCallback;
            channel.Closed += ChannelEventCallback;
            channel.Faulted += ChannelEventCallback;

            // Multicast handlers run in the order they were added. On Faulted, the state is first
            // set to Faulted and only then are the handlers removed, so later events from the dead
            // channel, such as Closed during an abort, cannot overwrite Faulted.
            channel.Faulted += ChannelFaultedCallback;
        }

        private void UnRegisterChannelEvents(IClientChannel channel)
        {
            channel.Opening -= ChannelEventCallback;
            channel.Opened -= ChannelEventCallback;
            channel.Closing -= ChannelEventCallback;
            channel.Closed -= ChannelEventCallback;
            channel.Faulted -= ChannelEventCallback;

            channel.Faulted -= ChannelFaultedCallback;
        }

        private void ChannelEventCallback(object sender, EventArgs e)
        {
            // The cast works by value. Created through Faulted line up with CommunicationState
            // values 0 to 5, and None (6) has no counterpart there.
            ChannelState = Channel1 == null ? ChannelState.None : (ChannelState)Channel1.State;
        }

        private void ChannelFaultedCallback(object sender, EventArgs e)
        {
            UnRegisterChannelEvents((IClientChannel)sender);
        }

        private void OnConfigBinding(System.ServiceModel.Channels.Binding e)
        {
            ConfigBinding?.Invoke(this, e);
        }

        #endregion

        private T _proxy;
        private readonly string _uri;
        private ChannelFactory<T> _factory;

        /// <summary>
        /// Mono's client channel stays Opened when a call fails on a lost connection, where .NET's
        /// faults. Calls go through this proxy, which reports such a failure as Faulted, so that
        /// Client rebuilds the channel on its next use.
        /// </summary>
        private sealed class FaultReportingProxy : RealProxy
        {
            private readonly Channel<T> _owner;
            private readonly T _inner;

            public FaultReportingProxy(Channel<T> owner, T inner) : base(typeof(T))
            {
                _owner = owner;
                _inner = inner;
            }

            /// <summary>
            /// Each call on the transparent proxy arrives here as a message and is replayed on the
            /// real channel by reflection. The same args array is used both ways, so ref and out
            /// values written by the call reach the caller.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var args = call.Args;
                try
                {
                    var result = call.MethodBase.Invoke(_inner, args);
                    return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    // Reflection wraps the real exception. It is unwrapped and put into the
                    // ReturnMessage, so the caller sees the original exception type.
                    var error = ex.InnerException;
                    // Timeouts and transport-level CommunicationExceptions mark the channel
                    // Faulted. A FaultException is a fault reply from the service over a working
                    // channel, so it leaves the state alone. The nested class may use the owner's
                    // private setter.
                    if (error is TimeoutException || error is CommunicationException && !(error is FaultException))
                        _owner.ChannelState = ChannelState.Faulted;
                    return new ReturnMessage(error, call);
                }
            }
        }
    }
}
