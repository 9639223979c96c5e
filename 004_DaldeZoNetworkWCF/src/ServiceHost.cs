/*
 * Publishes a single service instance at one address under contract TContract. Start tears down
 * any previous host and builds a new System.ServiceModel.ServiceHost around the instance. It picks
 * a binding from the Uri scheme, lets ConfigBinding subscribers adjust it, adds the endpoint and
 * opens the host, and it returns failures as an ActionResult instead of throwing. Stop and Dispose
 * close the current host, and Start can be called again to rebuild it, for example after a fault.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using SysaLix.Common;

namespace DaldeZo.Network.WCF
{
    public sealed class ServiceHost<TContract> : IDisposable
    {
        #region Field
        private readonly object _singletonService;
        private System.ServiceModel.ServiceHost _host;
        #endregion

        #region Property

        /// <summary>
        /// Reads the host that Start builds, so Start must have run first.
        /// </summary>
        public IReadOnlyCollection<ServiceEndpoint> Endpoints => _host.Description.Endpoints;
        /// <summary>
        /// Start reads this each time, so a change takes effect on the next Start.
        /// </summary>
        public string Uri { get; set; }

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


        #endregion

        #region Event

        public event EventHandler<System.ServiceModel.Channels.Binding> ConfigBinding;

        #endregion

        #region Method

        public ServiceHost(object singletonService, string uri)
        {
            _singletonService = singletonService;
            Uri = uri;
        }

        public ActionResult Start()
        {
            try
            {
                // A faulted communication object throws on Close, so it is aborted instead. A host
                // in any other state is closed before it is replaced.
                if (_host?.State == CommunicationState.Faulted) _host.Abort();
                else _host?.Close();
                // Passing an instance makes WCF serve every call with this one object. WCF accepts
                // that only when the service type uses single instance context mode.
                _host = new System.ServiceModel.ServiceHost(_singletonService);
                System.ServiceModel.Channels.Binding binding = GetBinding();
                // Subscribers may change the binding before it is attached to the endpoint.
                OnConfigBinding(binding);
                _host.AddServiceEndpoint(typeof(TContract), binding, Uri);
                _host.Open();
            }
            catch (CommunicationException ex)
            {
                // -1 marks a communication failure, such as an address already in use. -2 marks
                // any other error, including the NotSupportedException that GetBinding throws for
                // an unknown scheme.
                return new ActionResult(-1, $"An communication exception occurred: {ex.Message}");
            }
            catch (Exception ex)
            {
                return new ActionResult(-2, $"An communication exception occurred: {ex.Message}");
            }

            return ActionResult.OK;
        }

        public ActionResult Stop()
        {
            // The same teardown as in Start. With no host it does nothing and still returns OK.
            if (_host?.State == CommunicationState.Faulted) _host.Abort();
            else _host?.Close();

            return ActionResult.OK;
        }

        private System.ServiceModel.Channels.Binding GetBinding()
        {
            string str = Uri;
            if (str.StartsWith("net.pipe", StringComparison.OrdinalIgnoreCase))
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
            else if (str.StartsWith("http", StringComparison.OrdinalIgnoreCase))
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
            else if (str.StartsWith("net.tcp", StringComparison.OrdinalIgnoreCase))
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

            throw new NotSupportedException($"{str} Not Support");
        }
        public void Dispose()
        {
            // Closing waits up to CommunicationTimeout. A host in any other state, such as
            // Faulted, is left as it is.
            if (_host?.State == CommunicationState.Opened) _host.Close(CommunicationTimeout);
        }

        private void OnConfigBinding(System.ServiceModel.Channels.Binding e)
        {
            ConfigBinding?.Invoke(this, e);
        }

        #endregion
    }
}
