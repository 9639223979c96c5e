/*
 * Hosts a single service object for contract TContract at Uri over WCF. Start tears down any
 * previous host, builds a new ServiceHost around the same instance and picks a binding from the
 * URI scheme using the configured sizes and timeouts. It then lets ConfigBinding subscribers
 * adjust the binding, adds one endpoint and opens it. Failures come back as an ActionResult
 * instead of being thrown: -1 for communication errors and -2 for any other exception.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using SysaLix.Common;

namespace DaldeZo.Network.WCF
{
    public sealed class ServiceHost<TContract> : IDisposable
    {
        private readonly object _singletonService;
        private System.ServiceModel.ServiceHost _host;
        public IReadOnlyCollection<ServiceEndpoint> Endpoints => _host.Description.Endpoints;

        /// <summary>
        /// Read when Start builds the host, so a change takes effect on the next Start.
        /// </summary>
        public string Uri { get; set; }
        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(10);
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Defaults of 1 GiB (1,073,741,824 bytes), copied into the binding on each Start.
        /// </summary>
        public long MaxBufferPoolSize { get; set; } = 1024 * 1024 * 1024;
        public long MaxReceivedMessageSize { get; set; } = 1024 * 1024 * 1024;

        public ServiceHost(object singletonService, string uri)
        {
            _singletonService = singletonService;
            Uri = uri;
        }

        public ActionResult Start()
        {
            try
            {
                // A faulted host cannot be closed gracefully, so it is aborted instead; any other
                // previous host is closed.
                if (_host?.State == CommunicationState.Faulted) _host.Abort();
                else _host?.Close();
                // Hosting an instance rather than a type requires the service class to use
                // InstanceContextMode.Single in WCF.
                _host = new System.ServiceModel.ServiceHost(_singletonService);
                var binding = GetBinding();
                //自定义
                OnConfigBinding(binding);
                
                _host.AddServiceEndpoint(typeof(TContract), binding, Uri);
                _host.Open();
            }
            catch (CommunicationException ex)
            {
                // Communication failures give -1; anything else, such as an unsupported scheme
                // from GetBinding, gives -2 below.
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
            // Returns OK whenever the teardown does not throw; an exception from Close propagates.
            if (_host?.State == CommunicationState.Faulted) _host.Abort();
            else _host?.Close();
            return ActionResult.OK;
        }

        private Binding GetBinding()
        {
            var uri = Uri;
            // Same scheme rules as the client channel, so both ends must use matching prefixes; an
            // unsupported scheme throws.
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


        public void Dispose()
        {
            // Closes only an opened host, waiting at most CommunicationTimeout.
            if (_host?.State == CommunicationState.Opened) _host.Close(CommunicationTimeout);
        }

        public event EventHandler<Binding> ConfigBinding;
        private void OnConfigBinding(Binding e) => ConfigBinding?.Invoke(this, e);
    }
}
