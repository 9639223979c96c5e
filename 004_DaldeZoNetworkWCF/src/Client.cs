/*
 * Keeps one Channel to a service and rebuilds it when needed. Connect replaces any existing
 * channel, opens a new one and starts a heartbeat timer that raises KeepAlive while the channel is
 * Opened. The timer stops when the channel reports Faulted or Closed. Reading Proxy reconnects to
 * the last remote address when the channel is missing, disposed or Faulted, and _lockObj keeps
 * Connect and that rebuild from running at the same time.
 */
using SysaLix.Common;
using System;
using System.Threading;

namespace DaldeZo.Network.WCF
{
    public sealed class Client<T> : IDisposable where T : class
    {
        #region Field

        private Channel<T> _channel;
        /// <summary>
        /// 取消令牌
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// 心跳定时器
        /// </summary>
        private readonly AutoResetTimer _timer;

        private readonly object _lockObj = new object();

        #endregion

        #region Property

        /// <summary>
        /// 获取通讯通道
        /// </summary>
        public System.ServiceModel.IClientChannel ClientChannel => _channel.Channel1;

        /// <summary>
        /// 获取代理对象
        /// </summary>
        public T Proxy
        {
            get
            {
                // Checked once without the lock for the common case, then again inside it, so that
                // concurrent readers who all see Faulted cause only one reconnect.
                if (_channel == null || _channel.IsDisposed || _channel.ChannelState == ChannelState.Faulted)
                {
                    lock (_lockObj)
                    {
                        if (_channel == null || _channel.IsDisposed || _channel.ChannelState == ChannelState.Faulted)
                        {
                            // The result is discarded. If reconnecting fails, the getter returns
                            // the current channel's proxy, or null when there is no channel.
                            Reconnect();
                        }
                    }
                }

                return _channel?.Proxy;
            }
        }

        /// <summary>
        /// 获取通道状态
        /// </summary>
        public ChannelState ChannelState => _channel?.ChannelState ?? ChannelState.None;
       

        /// <summary>
        /// 获取或设置通讯超时
        /// </summary>
        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// 获取或设置连接超时
        /// </summary>
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(30);

        public bool IsDisposed { get; private set; }

        #endregion

        #region Constructor

        public Client()
        {
            _timer = new AutoResetTimer();
            _timer.Elapsed += (sender, args) =>
            {
                // The timer keeps its default of 5000 ms, so KeepAlive fires about every five
                // seconds while the channel is Opened. It runs on the timer's worker thread.
                if (_channel != null && _channel.ChannelState == ChannelState.Opened)
                    KeepAlive?.Invoke(this, EventArgs.Empty);
            };
            
        }

        #endregion

        #region Event

        public event EventHandler KeepAlive;

        public event EventHandler ChannelStateChanged;

        #endregion

        #region Method

        public ActionResult Connect(string uri)
        {
            try
            {
                lock (_lockObj)
                {
                    if (_channel != null)
                    {
                        // Unhooked before closing, so the old channel's closing events neither
                        // stop the timer nor reach this client's ChannelStateChanged subscribers.
                        _channel.ChannelStateChanged -= OnChannelStateChanged;
                        _channel.Close();
                    }
                    _cts?.Cancel();
                    _cts?.Dispose();
                    _cts = new CancellationTokenSource();

                    _channel = new Channel<T>(uri);
                    _channel.ChannelStateChanged += OnChannelStateChanged;
                    // Only the timeouts are copied, so the client's 30-second values replace the
                    // channel's 10-second ones. The buffer and message size limits keep Channel's
                    // defaults.
                    _channel.CommunicationTimeout = CommunicationTimeout;
                    _channel.ConnectTimeout = ConnectTimeout;
                    _channel.Open();

                    _timer.Start();
                    return ActionResult.OK;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unsupported scheme or an unreachable server, comes
                // back as a result instead of an exception.
                return new ActionResult(-1, $"创建代理失败->{ex.Message}", ex);

            }
        }

        public void Open()
        {
            _channel?.Open();
            if (_channel != null) _timer.Start();
        }

        public void Close()
        {
            _channel?.Close();
        }

        private void OnChannelStateChanged(object sender, EventArgs e)
        {
            if (ChannelState == ChannelState.Faulted || ChannelState == ChannelState.Closed)  _timer.Stop();
            ChannelStateChanged?.Invoke(this, EventArgs.Empty);
        }
        public ActionResult Reconnect()
        {
            // Reuses the current channel's remote address. With no local address, meaning no
            // channel or one that was never opened, nothing is rebuilt.
            if (_channel?.Channel1?.LocalAddress == null) return new ActionResult(-1, "未连接");
            string uri = _channel.Channel1.RemoteAddress.ToString();

            return Connect(uri);
        }

        public void Dispose()
        {
            if (IsDisposed) return;

            if (ChannelState == ChannelState.Opened) Close();

            _timer?.Dispose();
            _channel?.Dispose();
            _cts?.Dispose();
            IsDisposed = true;
        }

        #endregion
    }
}
