/*
 * The application singleton, built on first use, creates JSON storage and a service host, merges
 * host and container messages into one Message event, registers four named components and runs
 * validation once a minute. Init restores and autostarts services, takes the first IImageGrabNode
 * as Server and looks up the board manager, performance monitor and camera array components.
 * StartGrab and StopGrab look up the image grab component on each call and return its result. Main
 * sets the working directory and native search paths, allows one instance per executable path,
 * then runs the main form.
 */
using DaldeZo.Common;
using DaldeZo.Core.Services;
using DaldeZo.ImageGrabServer.Services;
using DaldeZo.ImageGrabServer.Services.BoardManager;
using SysaLix.Briterio;
using SysaLix.Briterio.Diagnostics;
using SysaLix.Briterio.IO;
using SysaLix.Briterio.Storage;
using SysaLix.Briterio.Utility;
using SysaLix.Briterio.Win32;
using SysaLix.Briterio.WindowsForms;
using SysaLix.Common;
using SysaLix.Service;
using SysaLix.Service.Discoverers;
using SysaLix.Service.WindowsForms;
using System.Reflection;
using System.Text.RegularExpressions;
using Timer = System.Timers.Timer;

namespace DaldeZo.ImageGrabServer;

internal sealed class ImageGrabServerApp
{
    private readonly System.Timers.Timer _timer;

    /// <summary>
    ///     构造
    /// </summary>
    private ImageGrabServerApp()
    {
        //引用数据存储
        Storage = new JsonFileStorage(Path.Combine("Data", "Storage"), ".json");
       
        //初始化服务管理器
        ServiceManager = new ServiceHostBuilder()
            .UseBuiltinDiscoverer()
            .UseLocalMetaStorage(Path.Combine(Environment.CurrentDirectory, "Services"))
            .UseLocalDataStorage(Path.Combine(Environment.CurrentDirectory, "Data", "Services"))
            .Build();
        // Host messages keep their original sender; container messages arrive wrapped and are
        // unwrapped to their Message before being raised.
        ServiceManager.Message += (s, e) =>
        {
            Message?.Invoke(s, e);
        };
        ServiceManager.Container.Message += (s, e) =>
        {
            Message?.Invoke(s, e.Message);
        };
        //初始化依赖组件管理器
        ComponentManager = new ComponentManager(ServiceManager.Container, Storage);
        // These names are the keys passed to GetComponent in Init, StartGrab and StopGrab;
        // renaming one side alone makes those lookups fail.
        ComponentManager.AddDependent("ImageGrabService", typeof(IImageGrabService));
        ComponentManager.AddDependent("BoardManagerService", typeof(IBoardManagerService));
        ComponentManager.AddDependent("PerformanceMonitorService", typeof(IPerformanceMonitorService));
        ComponentManager.AddDependent("CameraArrayService", typeof(ICameraArrayService));


        //验证软件
        Utility.Tools.Validate();
        // 60 * 1000 ms gives a one-minute interval on top of the synchronous call above;
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so these later checks run
        // off the UI thread.
        _timer = new Timer(60 * 1000);
        _timer.Elapsed += (_, _) =>
        {
            Utility.Tools.Validate();
        };
        _timer.Start();
    }

    /// <summary>
    ///     是否已初始化
    /// </summary>
    public bool IsInit { get; set; }

    /// <summary>
    ///     图像管理服务端
    /// </summary>
    public IImageGrabNode Server { get; private set; }
    /// <summary>
    ///     相机管理服务端
    /// </summary>
    public ICameraArrayService CameraArrayService { get; private set; }
    /// <summary>
    ///     性能监视服务
    /// </summary>
    public IPerformanceMonitorService PerformanceMonitor { get; private set; }
    /// <summary>
    /// 对象管理
    /// </summary>
    public ServiceManager ServiceManager { get; }
    /// <summary>
    /// 依赖组件管理
    /// </summary>
    public ComponentManager ComponentManager { get; }    
    /// <summary>
    ///     图形管理
    /// </summary>
    public BoardContextManager BoardManager { get; private set; }
    /// <summary>
    /// 数据存储
    /// </summary>
    public JsonFileStorage Storage { get; }
    /// <summary>
    ///     应用名称
    /// </summary>
    public string AppName => "取图服务节点";

    /// <summary>
    /// Creating the instance runs the constructor, so storage paths and the service host are fixed
    /// by the current directory at that moment.
    /// </summary>
    public static readonly ImageGrabServerApp Instance = new();

    /// <summary>
    ///     停止所有服务
    /// </summary>
    public void Clean()
    {
        // The stops are awaited: Mono aborts a service thread still running when Main returns and
        // waits for it, and its finally then waits forever for the status observer aborted with
        // it.
        var stops = new List<Task>();
        // All stops are started before any is waited on, so services stop together; a failure in
        // any task comes out of WaitAll as an AggregateException.
        foreach (var item in ServiceManager.Container.Items)
            stops.Add(item.StopAsync());
        Task.WaitAll(stops.ToArray());
    }


    /// <summary>
    ///     初始化
    /// </summary>
    public void Init()
    {
        // IsInit is set only at the end, so if a step below throws, the next call starts again
        // from Restore.
        if (IsInit) return;
        //恢复服务
        ServiceManager.Restore();
        // Component initialization and the lookups below run only after services are restored and
        // autostarted.
        ServiceManager.AutoStart();


        //初始化依赖组件
        ComponentManager.Init();

        //获取服务端
        var imageGrabNodes = ServiceManager.Container.QueryService(typeof(IImageGrabNode));
        // With several matching nodes only the first is used; with none, Server stays null and
        // ServerInitialized is not raised.
        if (imageGrabNodes.Length > 0)
        {
            Server = (IImageGrabNode)imageGrabNodes[0].ServiceInstance;
            ServerInitialized?.Invoke(this, EventArgs.Empty);
        }

        //检索服务接口
        // Each component lookup may leave its property null when the component is missing; callers
        // must check.
        BoardManager = ComponentManager.GetComponent<IBoardManagerService>("BoardManagerService").Data?.ContextManager;
        PerformanceMonitor = ComponentManager.GetComponent<IPerformanceMonitorService>("PerformanceMonitorService").Data;
        CameraArrayService = ComponentManager.GetComponent<ICameraArrayService>("CameraArrayService").Data;
        IsInit = true;
    }

    /// <summary>
    ///     服务端初始化
    /// </summary>
    public event EventHandler ServerInitialized;

    /// <summary>
    ///     消息
    /// </summary>
    public event EventHandler<LogMessage> Message;

    /// <summary>
    /// 参数显示
    /// </summary>
    public void ShowDevConfig()
    {
        using FormDepConfig f = new(ComponentManager, ServiceManager.Container);
        // ShowDialog blocks until the form closes; the using then disposes it.
        f.ShowDialog();
    }

    /// <summary>
    /// 配置服务
    /// </summary>
    public void ShowServiceMgr() {

        using FormServiceManager f = new(ServiceManager);
        f.ShowDialog();
    }


    /// <summary>
    /// 开始
    /// </summary>
    /// <returns></returns>
    public IActionResult StartGrab()
    {
        ActionResult<IImageGrabService> p = ComponentManager.GetComponent<IImageGrabService>("ImageGrabService");
        // A failed lookup is returned as is, so the caller receives the lookup's error result
        // instead of a grab result.
        if (!p.Success)
            return p;
        return p.Data.StartGrab();
    }

    /// <summary>
    /// Lets other code publish a log message through the same Message event, with the app as
    /// sender.
    /// </summary>
    public void OnMessage(LogMessage message)
    {
        Message?.Invoke(this, message);
    }
    /// <summary>
    /// 结束
    /// </summary>
    /// <returns></returns>
    public IActionResult StopGrab()
    {
        ActionResult<IImageGrabService> p = ComponentManager.GetComponent<IImageGrabService>("ImageGrabService");
        if (!p.Success)
            return p;
        return p.Data.StopGrab();
    }
    /// <summary>
    /// 清除图像数据
    /// </summary>
    public void ClearImages() {
        // Needs Init to have set BoardManager; before Init, or without the board manager
        // component, it is null and this call throws.
        BoardManager.DeleteAll();
    }
}

internal static class Program
{
    /// <summary>
    ///     应用程序的主入口点。
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        // The pattern is not anchored, so any argument containing -debug or /debug, in any case,
        // shows a blocking box before startup.
        if (Array.Exists(args, d => Regex.IsMatch(d, @"[-/]debug", RegexOptions.IgnoreCase)))
            MessageBox.Show("DEBUG");
        // Relative paths such as Data and Services then resolve against the executable's folder,
        // whatever folder the process was started from.
        Environment.CurrentDirectory =
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        DumpHelper.EnableWindowsCrashDump(Environment.CurrentDirectory);
        PrivilegeHelper.EnablePrivilege("SeLockMemoryPrivilege");
        AutoRunHelper.EnableAutoRun();
        // Adds the dll\x64 or dll\x86 folder, and the plain x64 or x86 folder, chosen by process
        // bitness, to the path.
        EnvironmentHelper.AddPath(Path.Combine(Environment.CurrentDirectory, "dll",
            Environment.Is64BitProcess ? "x64" : "x86"));
        EnvironmentHelper.AddPath(
            Path.Combine(Environment.CurrentDirectory, Environment.Is64BitProcess ? "x64" : "x86"));
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        using Mutex m = new(true, "Global\\" + PathTool.RemoveInvalidateChar(Assembly.GetCallingAssembly().Location),
            out bool isFirst);
        if (!isFirst)
        {
            // A second start from the same path shows this alert and exits without creating the
            // form.
            DialogHelper.Alert(string.Format("程序已经运行实例{0}", Assembly.GetExecutingAssembly().GetName()),
                @"注意");
            return;
        }

        Application.Run(new FormMain(args));
    }
}
