/*
 * Proxies calls to the central API server through a WCF client and keeps that channel alive while
 * the service runs. DoWork creates the client, connects once, then checks every second, setting
 * IsReady until cancellation. CheckWCF is the common gate: it reconnects under a lock when the
 * channel is faulted or closed. The keep-alive event and each API method go through it first, and
 * API methods turn any exception into a failed result.
 */
using System;
using System.Threading;
using DaldeZo.Common;
using SysaLix.Service;
using SysaLix.Service.UI.PropertyGrid;
using DaldeZo.Common.Model;
using DaldeZo.Network.Machine;
using System.Collections.Concurrent;
using SysaLix.Common;
using UtilityCaller;
using DaldeZo.Network.WCF;
using DaldeZo.Core;
using SysaLix.Briterio.SDK;
using Utility;
using DaldeZo.Common.Material;
using DaldeZo.Common.Protocols.C2S;
using Newtonsoft.Json;

namespace DaldeZo.Reviewer.Services.CentralProxy
{
    /// <summary>
    /// 主控api代理服务
    /// </summary>
    sealed class CentralProxyService : ServiceComponentBase, ICentralProxyService
    {

        public ContainerItem ContainerItem { get; }

        /// <summary>
        /// Created with the instance; Connect reads ServerUri from it at every attempt, so a
        /// changed URI takes effect on the next reconnect.
        /// </summary>
        public CentralProxyServiceConfig Config { get; } = new CentralProxyServiceConfig();

        private ServiceContext _context;

        /// <summary>
        /// Serialises reconnects so the polling loop, the keep-alive handler and API callers do not
        /// reconnect the same client at once.
        /// </summary>
        private readonly object _lockObj = new object();

        public CentralProxyService(ContainerItem containerItem)
        {
            this.ContainerItem = containerItem;
            // No dependencies; the component is registered only under ICentralProxyService.
            this.DependencyInterface = new RoleDependent[] { };
            this.RoleInterfaces = new Type[] { typeof(ICentralProxyService) };
        }


        private Client<IApiServer> _wcfClient = null;
        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;

            _wcfClient = new Client<IApiServer>();
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            _wcfClient.ConnectTimeout = TimeSpan.FromSeconds(30);
            _wcfClient.CommunicationTimeout = TimeSpan.FromMinutes(1);
            // Keep-alive notifications rerun CheckWCF, giving reconnect attempts outside the
            // one-second loop.
            _wcfClient.KeepAlive += ClientKeepAlive;

            context.ReportStatus(ServiceState.Running);

            // A failed first connect is only logged; the loop below keeps retrying through
            // CheckWCF.
            var actionResult = Connect();
            if (!actionResult.Success)
                context.OutputMessage(actionResult.Message, MessageLevel.Error);

            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(1000);

                // IsReady takes the success of each check, so it drops to false while the channel
                // is down or a reconnect fails.
                this.IsReady = CheckWCF();
            }

            return ActionResult.OK;
        }


        public override IRoleInterface GetInterface(Type interfaceType)
        {
            // Returns itself for every requested type.
            return this;
        }

        public IConfigData GetConfigData()
        {
            return this.Config;
        }

        public IActionResult ApplyConfigData()
        {
            return ActionResult.OK;
        }

        public IActionResult ShowControlPanel(ServiceContext context)
        {
            return ActionResult.OK;
        }

        public bool ChannelConnected { get; private set; }
        private ActionResult Connect()
        {
            return _wcfClient.Connect(Config.ServerUri);
        }
        /// <summary>
        /// Result by state: no client gives an error, Opened gives OK, Faulted or Closed triggers a
        /// locked reconnect, and any other state (such as still opening) gives an error without
        /// reconnecting.
        /// </summary>
        private ActionResult CheckWCF()
        {
            if (_wcfClient == null)
                return new ActionResult(-1, "服务未运行");

            if (_wcfClient.ChannelState == ChannelState.Opened)
                return ActionResult.OK;

            if (_wcfClient.ChannelState == ChannelState.Faulted || _wcfClient.ChannelState == ChannelState.Closed)
            {
                lock (_lockObj)
                {
                    // 双重验证
                    if (_wcfClient.ChannelState == ChannelState.Opened)
                        return ActionResult.OK;

                    // Connect's result becomes the check's result, so one failed reconnect fails
                    // the current call.
                    return Connect();
                }
            }

            return new ActionResult(-1, "未建立WCF通道");
        }
        private void ClientKeepAlive(object sender, EventArgs e)
        {
            // Exceptions are swallowed so a failing check cannot escape from the client's event.
            try
            {
                Keep();
            }
            catch
            {
            }
        }
        public void Keep()
        {
            CheckWCF();
        }


        public ActionResult GetBoardSideListData(out BoardListData list, string lotId, DateTime updateTime, bool full)
        {
            // Outputs are set before the try so callers get a defined value when the check fails
            // or an exception is caught.
            list = null;

            try
            {
                var result = CheckWCF();
                // The result converts to bool by success; a failed check is returned as is without
                // touching the proxy.
                return result
                    ? _wcfClient.Proxy.GetBoardSideListData(out list, lotId, updateTime, full)
                    : result;
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult GetBoardResultInfo(string id, out BoardResultInfo boardResultInfo)
        {
            boardResultInfo = default;

            try
            {
                var result = CheckWCF();
                return result
                    ? _wcfClient.Proxy.GetBoardResultInfo(id, out boardResultInfo)
                    : result;
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public ActionResult GetLotInfo(out string lotId, out string lotName, out string template, out int nextSerialNum)
        {
            lotId = null;
            lotName = null;
            template = null;
            nextSerialNum = 0;

            try
            {
                var result = CheckWCF();
                return result
                    ? _wcfClient.Proxy.GetLotInfo(out lotId, out lotName, out template, out nextSerialNum)
                    : result;
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        public bool IsReady { get; private set; }
    }
}
