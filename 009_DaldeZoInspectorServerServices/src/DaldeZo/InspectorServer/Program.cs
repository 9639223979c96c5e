/*
 * Builds one shared application object that creates a service manager and a component manager over
 * folders under the current directory, and forwards both managers' log messages through one
 * Message event. Init restores and auto-starts the services, keeps the first IInspectorNode
 * service as Server and reads the performance monitor component. Clean stops every container
 * service and blocks until all have stopped. Main prepares the process (working directory, crash
 * dumps, memory-lock privilege, native library paths, lower priority), then uses a machine-wide
 * named mutex so only one FormMain runs at a time.
 */
using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Points;
using DaldeZo.Common.Work;
using DaldeZo.Core;
using DaldeZo.Core.Inspector;
using DaldeZo.Core.Message;
using DaldeZo.Core.Services;
using DaldeZo.InspectorServer.Services;
using DaldeZo.Network.MessageBus.Messages;
using SysaLix.Briterio;
using SysaLix.Briterio.Diagnostics;
using SysaLix.Briterio.IO;
using SysaLix.Briterio.Storage;
using SysaLix.Briterio.Utility;
using SysaLix.Briterio.Win32;
using SysaLix.Briterio.WindowsForms;
using SysaLix.Common;
using SysaLix.Service;
using SysaLix.Service.WindowsForms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DaldeZo.InspectorServer
{
    internal sealed class InspectorServerApp
    {
        /// <summary>
        /// Created once on first use; the constructor is private, so every caller shares the same
        /// storage and managers.
        /// </summary>
        public static readonly InspectorServerApp Instance = new InspectorServerApp();

        public event EventHandler ServerInitialized;

        public event EventHandler<LogMessage> Message;

        public bool IsInit { get; set; }

        public Services.IInspectorNode Server { get; private set; }
        public ServiceManager ServiceManager { get; }
        public ComponentManager ComponentManager { get; }

        public SysaLix.Briterio.Storage.JsonFileStorage Storage { get; }

        public string AppName => "分析运算节点";

        private InspectorServerApp()
        {
            // The storage paths resolve against the current directory at construction time, so
            // that directory must already point at the program folder when Instance is first
            // touched.
            Storage = new JsonFileStorage(Path.Combine(Environment.CurrentDirectory, "Data\\Storage"));

            ServiceManager = new ServiceHostBuilder().UseBuiltinDiscoverer(null).
                UseLocalMetaStorage(Path.Combine(Environment.CurrentDirectory, "Services")).
                UseLocalDataStorage(Path.Combine(Environment.CurrentDirectory, "Data\\Services")).Build();
            // The component manager shares the service container and the same JSON storage, so
            // components can resolve running services.
            ComponentManager = new ComponentManager(ServiceManager.Container, Storage);

            // 添加运行环境服务接口组件
            ComponentManager.AddDependent("PerformanceMonitorService", typeof(IPerformanceMonitorService));
            // The container event carries its LogMessage in e.Message, so both sources reach
            // subscribers as the same LogMessage type.
            ServiceManager.Message += (s, e) => Message?.Invoke(s, e);
            ServiceManager.Container.Message += (s, e) => Message?.Invoke(s, e.Message);
        }
        public void Clean()
        {
            // 停止所有服务
            var stops = new List<Task>();
            foreach (ContainerItem s in ServiceManager.Container.Items)
            {
                // The stops are awaited: Mono aborts a service thread still running when Main
                // returns and waits for it, and its finally then waits forever for the status
                // observer aborted with it.
                stops.Add(s.StopAsync());
            }
            // Blocks until every stop task finishes; if any stop faults, WaitAll throws an
            // AggregateException after all have ended.
            Task.WaitAll(stops.ToArray());
        }
        public void Init()
        {
            // Once Init has succeeded, later calls do nothing; if a step throws, IsInit stays
            // false and the next call runs Restore again.
            if (IsInit) return;
            ServiceManager.Restore();
            ServiceManager.AutoStart();


            ComponentManager.Init();
            // Only the first matching service is used; when none exists, Server stays null and
            // ServerInitialized is not raised.
            var res = ServiceManager.Container.QueryService(typeof(IInspectorNode));
            if (res.Length > 0)
            {
                Server = (Services.IInspectorNode)res[0].ServiceInstance;
                ServerInitialized?.Invoke(this, EventArgs.Empty);
            }
            var monitor = ComponentManager.GetComponent<IPerformanceMonitorService>("PerformanceMonitorService");
            PerformanceMonitor = monitor.Data;
            IsInit = true;
        }

        public IPerformanceMonitorService PerformanceMonitor { get; private set; }

        public void OnMessage(LogMessage message)
        {
            Message?.Invoke(this, message);
        }

        public void ShowDevConfig()
        {
            // The dialog is modal and is disposed as soon as it closes.
            using (var form = new FormDepConfig(ComponentManager, ServiceManager.Container))
            {
                form.ShowDialog();
            }
        }
        public void ShowServiceMgr()
        {
            using (var form = new FormServiceManager(ServiceManager))
            {
                form.ShowDialog();
            }
        }

        public void ClearImages()
        {
        }
    }


    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary> 
        [STAThread]
        static void Main(string[] args)
        {
            //分析运算节点
            Environment.CurrentDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            // 转储崩溃日志
            DumpHelper.EnableWindowsCrashDump(Environment.CurrentDirectory);
            // 内存锁定权限检查和提升
            PrivilegeHelper.EnablePrivilege("SeLockMemoryPrivilege");
            // 开机自启
            AutoRunHelper.EnableAutoRun();

            // Two native library folders are added to the search path, picked by process bitness:
            // for example "dll\x64" and then "x64" under the program folder in a 64-bit process.
            var newPath = Path.Combine(Environment.CurrentDirectory, "dll", Environment.Is64BitProcess ? "x64" : "x86");
            EnvironmentHelper.AddPath(newPath ?? "");
            newPath = Path.Combine(Environment.CurrentDirectory, Environment.Is64BitProcess ? "x64" : "x86");
            EnvironmentHelper.AddPath(newPath ?? "");
            // 尽量避免边缘设备上的CPU资源抢占           
            using (var process = Process.GetCurrentProcess())
            {
                // The process handle is disposed right after the priority is lowered; the priority
                // stays on the process.
                process.PriorityClass = ProcessPriorityClass.BelowNormal;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The mutex name comes from the assembly path with invalid characters removed, so
            // copies installed in different folders can run side by side.
            var key = PathTool.RemoveInvalidateChar(Assembly.GetCallingAssembly().Location);
            // The "Global\" prefix makes the name visible across sessions; isCreateSucceed is
            // false when another process already holds the name.
            var mt = new Mutex(true, @"Global\" + key, out var isCreateSucceed);
            // The using block keeps the mutex referenced and owned until FormMain closes, and
            // releases it on exit.
            using (mt)
            {
                if (!isCreateSucceed)
                {
                    DialogHelper.Alert(string.Format("程序已经运行实例{0}", Assembly.GetExecutingAssembly().GetName()),
                                        "注意");
                    return;
                }
                Application.Run(new FormMain());
            }
        }
    }
}
