/*
 * Keeps a Channel<T> proxy usable for callers. Connect replaces any existing channel with a new
 * one for the URI, copies the timeouts to it, opens it and starts the keep-alive timer, returning
 * an ActionResult instead of throwing. Reading Proxy rebuilds the channel through Reconnect when
 * it is missing, disposed or faulted. The timer raises KeepAlive only while the channel is Opened.
 * A change to Faulted or Closed stops the timer before ChannelStateChanged is passed on.
 */
using System;
using System.ServiceModel;
using SysaLix.Common;

namespace DaldeZo.Network.WCF
{
    public sealed class Client<T> : IDisposable where T : class
    {
        private Channel<T> _channel;
        private System.Threading.CancellationTokenSource _cts;
        private readonly AutoResetTimer _timer;
        public IClientChannel ClientChannel => _channel.Channel1;
        public T Proxy
        {
            get
            {
                // The unlocked test keeps the common path lock-free; the test is repeated inside
                // the lock so that concurrent readers rebuild the channel only once.
                if (!(_channel != null && !_channel.IsDisposed) || _channel.ChannelState == ChannelState.Faulted)
                {
                    lock (_lockObj)
                    {
                        if (!(_channel != null && !_channel.IsDisposed) || _channel.ChannelState == ChannelState.Faulted)
                        {
                            // The result is not checked; if Reconnect fails, the current channel's
                            // proxy, possibly null, is returned.
                            Reconnect();
                        }
                    }
                }
                return _channel?.Proxy;
            }
        }

        public ChannelState ChannelState => _channel?.ChannelState ?? ChannelState.None;
        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public bool IsDisposed { get; private set; }
        
        private readonly object _lockObj = new object();

        public Client()
        {
            _timer = new AutoResetTimer();
            _timer.Elapsed += (sender, args) =>
            {
                // KeepAlive fires only while the channel is open.
                if (_channel == null || _channel.ChannelState != ChannelState.Opened) return;
                KeepAlive?.Invoke(this, EventArgs.Empty);
            };
        }

        public ActionResult Connect(string uri)
        {
            try
            {
                lock (_lockObj)
                {
                    if (_channel != null)
                    {
                        // Detached before disposal so the old channel's closing does not raise
                        // ChannelStateChanged on this client.
                        _channel.ChannelStateChanged -= OnChannelStateChanged;
                        _channel.Dispose();
                    }

                    _cts?.Cancel();
                    _cts?.Dispose();
                    _cts = new System.Threading.CancellationTokenSource();
                    _channel = new Channel<T>(uri);
                    _channel.ChannelStateChanged += OnChannelStateChanged;
                    _channel.CommunicationTimeout = CommunicationTimeout;
                    _channel.ConnectTimeout = ConnectTimeout;
                    _channel.Open();

                    // Start does nothing if the timer's worker is already running.
                    _timer.Start();
                    return ActionResult.OK;
                }
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, $"创建代理失败->{ex.Message}", ex);
            }
        }
        public void Open()
        {
            _channel?.Open();
            if (_channel != null) _timer.Start();
        }
        public void Close() => _channel?.Close();

        private void OnChannelStateChanged(object sender, EventArgs e)
        {
            if (ChannelState == ChannelState.Faulted || ChannelState == ChannelState.Closed) _timer.Stop();

            ChannelStateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     重新连接
        /// </summary>
        /// <returns></returns>
        public ActionResult Reconnect()
        {
            // Needs an existing channel with a LocalAddress; it reconnects through Connect to that
            // channel's remote address.
            if (_channel?.Channel1?.LocalAddress == null) return new ActionResult(-1, "未连接");
            var oldAddress = _channel.Channel1.RemoteAddress.ToString();
            return Connect(oldAddress);
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            // An open channel is closed before the timer and the channel are disposed.
            if (ChannelState == ChannelState.Opened) Close();
            _timer?.Dispose();
            _channel?.Dispose();
            _cts?.Dispose();
            IsDisposed = true;
        }

        public event EventHandler KeepAlive;
        public event EventHandler ChannelStateChanged;
    }
}
