/*
 * Holds one process-wide application object. It builds a service host from the services found in
 * this assembly, and a component manager that maps named dependencies to service interfaces. Init
 * must run after construction: it restores and auto-starts services, then fills Server and the
 * five dependency properties. Log messages from the manager, from its container and from OnMessage
 * all come out through the Message event. Clean stops every container item and blocks until all
 * the stops finish.
 */
using DaldeZo.Common;
using DaldeZo.Core.Services;
using DaldeZo.Reviewer.Services;
using DaldeZo.Reviewer.Services.CentralProxy;
using SysaLix.Briterio.Storage;
using SysaLix.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DaldeZo.Reviewer
{
    internal sealed class ReviewerApp
    {
        public static readonly ReviewerApp Instance = new ReviewerApp();
        public bool IsInit { get; set; }

        public ServiceManager ServiceManager { get; }
        public ComponentManager ComponentManager { get; }
        public JsonFileStorage Storage { get; }
        public string AppName => "在线确认操作面板";

        public IReviewerNode Server { get; private set; }
        public IPerformanceMonitorService PerformanceMonitor { get; private set; }
        public ICentralProxyService CentralProxyService { get; private set; }
        public IBoardManagerService BoardManagerService { get; private set; }
        public IMaterialLib4 MaterialLibService { get; private set; }
        public IVrsOutputService Vrs { get; private set; }

        public event EventHandler ServerInitialized;
        public event EventHandler<LogMessage> Message;

        private ReviewerApp()
        {
            Storage = new JsonFileStorage(Path.Combine("Data", "Storage"), ".json");
            var executingAssembly = Assembly.GetExecutingAssembly();
            // The discoverer filter accepts only types from this executing assembly. Service
            // metadata and data are stored under the working directory.
            ServiceManager = new ServiceHostBuilder()
                 .UseBuiltinDiscoverer(config => config.UseCustomFilter((assembly, _, _) => assembly == executingAssembly))
                .UseLocalMetaStorage(Path.Combine(Environment.CurrentDirectory, "Services"))
                .UseLocalDataStorage(Path.Combine(Environment.CurrentDirectory, "Data", "Services"))
                .Build();
            ComponentManager = new ComponentManager(ServiceManager.Container, Storage);

            // Each name registered here must match the name passed to GetComponent in Init. For
            // example, "IMaterialLib" is bound to IMaterialLib4.
            ComponentManager.AddDependent("PerformanceMonitorService", typeof(IPerformanceMonitorService));
            ComponentManager.AddDependent("ICentralProxyService", typeof(ICentralProxyService));
            ComponentManager.AddDependent("IBoardManagerService", typeof(IBoardManagerService));
            ComponentManager.AddDependent("IMaterialLib", typeof(IMaterialLib4));
            ComponentManager.AddDependent("IVrsOutputService", typeof(IVrsOutputService));

            ServiceManager.Message += (s, e) => Message?.Invoke(s, e);
            // Container events carry a wrapper, so only its inner LogMessage is forwarded.
            // Subscribers get the same argument type from both sources.
            ServiceManager.Container.Message += (s, e) => Message?.Invoke(s, e.Message);
        }

        /// <summary>
        /// Returns when every stop has ended: Mono aborts a service thread still running when Main
        /// returns and waits for it, and its finally then waits forever for the status observer
        /// aborted with it.
        /// </summary>
        public void Clean()
        {
            var stops = new List<Task>();
            foreach (var item in ServiceManager.Container.Items)
            {
                stops.Add(item.StopAsync());
            }
            Task.WaitAll(stops.ToArray());
        }

        public void Init()
        {
            // IsInit is set only at the very end. If any step throws, the next call runs again
            // from Restore.
            if (IsInit)
                return;
            // Services are restored and auto-started before ComponentManager.Init. This lets the
            // component lookups below see running instances.
            ServiceManager.Restore();
            ServiceManager.AutoStart();
            ComponentManager.Init();

            {
                // Only the first matching service instance is used. If none is found, Server stays
                // null and ServerInitialized is not raised.
                var items = ((IServiceQuery)ServiceManager.Container).QueryService(typeof(IReviewerNode));
                if (items.Length > 0)
                {
                    Server = (IReviewerNode)items[0].ServiceInstance;
                    ServerInitialized?.Invoke(this, EventArgs.Empty);
                }
            }

            // Each property holds whatever Data the component manager returns for the registered
            // name.
            PerformanceMonitor = ComponentManager.GetComponent<IPerformanceMonitorService>("PerformanceMonitorService").Data;
            CentralProxyService = ComponentManager.GetComponent<ICentralProxyService>("ICentralProxyService").Data;
            BoardManagerService = ComponentManager.GetComponent<IBoardManagerService>("IBoardManagerService").Data;
            MaterialLibService = ComponentManager.GetComponent<IMaterialLib4>("IMaterialLib").Data;
            Vrs = ComponentManager.GetComponent<IVrsOutputService>("IVrsOutputService").Data;
            IsInit = true;
        }

        public void OnMessage(LogMessage message)
        {
            Message?.Invoke(this, message);
        }

        public void ShowDevConfig()
        {
            // The dialog is modal and is disposed when it closes.
            using var frm = new FormDepConfig(ComponentManager, ServiceManager.Container);
            frm.ShowDialog();
        }

        public void ShowServiceMgr()
        {
            using var frm = new SysaLix.Service.WindowsForms.FormServiceManager(ServiceManager);
            frm.ShowDialog();
        }
    }
}
