/*
 * Wraps one WCF client channel for contract T. Open picks a binding from the URI scheme: named
 * pipe, basic HTTP or net.tcp, each with security off. It lets ConfigBinding subscribers adjust
 * the binding, creates the proxy through a ChannelFactory and opens it. The channel's lifecycle
 * events are mirrored into ChannelState, which raises ChannelStateChanged only when the value
 * really changes. Close tries a graceful close and falls back to Abort, and Dispose closes and
 * then disposes the channel once.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DaldeZo.Network.WCF
{
    /// <summary>
    ///     通道状态
    /// </summary>
    public enum ChannelState
    {
        /// <summary>
        /// The first six members follow CommunicationState's order, so ChannelEventCallback can
        /// cast the WCF state directly; None means no channel state has been seen yet.
        /// </summary>
        Created,

        Opening,
        Opened,
        Closing,
        Closed,
        Faulted,
        None
    }

    internal class Channel<T> : IDisposable
    {
        /// <summary>
        /// Null when the proxy does not implement IClientChannel; in that case no events are wired
        /// and Open leaves the proxy unopened.
        /// </summary>
        public IClientChannel Channel1 { get; private set; }
        private T _proxy;
        public T Proxy => _proxy;
        public ChannelState ChannelState
        {
            get => _channelState;
            private set
            {
                if (_channelState == value) return;
                _channelState = value;
                ChannelStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsDisposed { get; private set; }

        private ChannelState _channelState = ChannelState.None;

        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Defaults of 1 GiB (1,073,741,824 bytes), copied into the binding each time Open builds
        /// it.
        /// </summary>
        public long MaxBufferPoolSize { get; set; } = 1024 * 1024 * 1024;
        public long MaxReceivedMessageSize { get; set; } = 1024 * 1024 * 1024;
        private readonly string _uri;

        public Channel(string uri)
        {
            _uri = uri;
        }

        public void Open()
        {
            // Does nothing when already opened or disposed; in any other state, including Faulted,
            // a fresh proxy replaces the old one.
            if (ChannelState == ChannelState.Opened) return;
            if (IsDisposed) return;
            var binding = GetBinding(_uri);
            //允许其他地方修改Binding
            OnConfigBinding(binding);

            var factory = new ChannelFactory<T>(binding, new EndpointAddress(_uri));
            _proxy = factory.CreateChannel();
            Channel1 = _proxy as IClientChannel;
            if (Channel1 != null)
            {
                RegisterChannelEvents(Channel1);
                // Exceptions from opening propagate to the caller.
                Channel1.Open();
            }
        }

        public void Close()
        {
            if (IsDisposed || Channel1 == null) return;
            try
            {
                Channel1.Close();
            }
            catch
            {
                // A graceful close that throws falls back to Abort.
                Channel1.Abort();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            Close();
            IsDisposed = true;
            // The channel is disposed only after the close attempt above.
            Channel1?.Dispose();
        }

        /// <summary>
        /// Chooses the binding by URI prefix, ignoring case; any other scheme throws
        /// NotSupportedException.
        /// </summary>
        private Binding GetBinding(string uri)
        {
            if (uri.StartsWith("net.pipe", StringComparison.OrdinalIgnoreCase))
            {
                return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    MaxBufferPoolSize = MaxBufferPoolSize,
                    MaxReceivedMessageSize = MaxReceivedMessageSize,
                    OpenTimeout = ConnectTimeout,
                    CloseTimeout = CommunicationTimeout,
                    SendTimeout = CommunicationTimeout,
                    ReceiveTimeout = CommunicationTimeout,
                };
            }

            if (uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return new BasicHttpBinding(BasicHttpSecurityMode.None)
                {
                    MaxBufferPoolSize = MaxBufferPoolSize,
                    MaxReceivedMessageSize = MaxReceivedMessageSize,
                    OpenTimeout = ConnectTimeout,
                    CloseTimeout = CommunicationTimeout,
                    SendTimeout = CommunicationTimeout,
                    ReceiveTimeout = CommunicationTimeout,
                };
            }

            if (uri.StartsWith("net.tcp", StringComparison.OrdinalIgnoreCase))
            {
                return new NetTcpBinding(SecurityMode.None)
                {
                    MaxBufferPoolSize = MaxBufferPoolSize,
                    MaxReceivedMessageSize = MaxReceivedMessageSize,
                    OpenTimeout = ConnectTimeout,
                    CloseTimeout = CommunicationTimeout,
                    SendTimeout = CommunicationTimeout,
                    ReceiveTimeout = CommunicationTimeout,
                };
            }

            throw new NotSupportedException($"{uri} Not Support");
        }


        /// <summary>
        ///     注册WCF通道事件
        /// </summary>
        /// <param name="channel"></param>
        private void RegisterChannelEvents(IClientChannel channel)
        {
            channel.Opening += ChannelEventCallback;
            channel.Opened += ChannelEventCallback;
            channel.Closing += ChannelEventCallback;
            channel.Closed += ChannelEventCallback;
            channel.Faulted += ChannelEventCallback;
            // ChannelEventCallback is added before ChannelFaultedCallback, so on a fault the state
            // is set to Faulted before the handlers are removed.
            channel.Faulted += ChannelFaultedCallback;
        }

        /// <summary>
        ///     取消注册WCF通道事件
        /// </summary>
        /// <param name="channel"></param>
        private void UnRegisterChannelEvents(IClientChannel channel)
        {
            channel.Opening -= ChannelEventCallback;
            channel.Opened -= ChannelEventCallback;
            channel.Closing -= ChannelEventCallback;
            channel.Closed -= ChannelEventCallback;
            channel.Faulted -= ChannelEventCallback;
            channel.Faulted -= ChannelFaultedCallback;
        }

        /// <summary>
        ///     WCF通道事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChannelEventCallback(object sender, EventArgs e)
        {
            // Reads the channel's live state rather than relying on which event fired, so each
            // handled event maps to the channel's current state.
            ChannelState = Channel1 == null ? ChannelState.None : (ChannelState)Channel1.State;
        }

        /// <summary>
        ///     WCF通道错误处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChannelFaultedCallback(object sender, EventArgs e)
        {
            // After a fault no further events are mirrored, so ChannelState stays Faulted until
            // Open builds a new channel.
            UnRegisterChannelEvents((IClientChannel)sender);
        }

        public event EventHandler<Binding> ConfigBinding;

        private void OnConfigBinding(Binding e) => ConfigBinding?.Invoke(this, e);

        public event EventHandler ChannelStateChanged;
    }
}
