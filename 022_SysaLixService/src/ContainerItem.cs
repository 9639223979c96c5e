/*
 * Wraps one configured service: it resolves the provider from the registry, has that provider
 * create the component instance, loads its stored config, and runs the component's DoWork on a
 * long-running task that a cancellation token stops. Status changes go through ReportStatus, which
 * signals an AutoResetEvent read by an Observer, so WaitingForStatus callers can block until a
 * chosen state while a run is active. Messages from the item and from the component, via
 * ServiceContext, land in a bounded list and are raised as events. The expected order is
 * construct, CreateServiceInstance, InitDependents and any SetRoleDependent calls, then Start and
 * Stop.
 */
using SysaLix.Common;
using SysaLix.Service.ObserverPatterns;
using SysaLix.Service.Storage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SysaLix.Service
{
    /// <summary>
    /// 容器条目，可利用此类控制服务的运作过程。
    /// </summary>
    public class ContainerItem : IDisposable
    {
        /// <summary>
        /// 服务ID
        /// </summary>
        public string Id => MetaData.Id;

        /// <summary>
        /// 服务名称
        /// </summary>
        public string Name => MetaData.Name;

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark => MetaData.Remark;

        /// <summary>
        /// 服务提供方ID
        /// </summary>
        public string ProviderId => MetaData.ProviderId;

        /// <summary>
        /// 服务提供方名称
        /// </summary>
        public string ProviderName => MetaData.ProviderName;

        /// <summary>
        /// 获取服务的MetaData对象
        /// </summary>
        public ServiceMeta MetaData { get; }

        /// <summary>
        /// 使用该服务后设置服务运行结束的超时时间，默认30秒
        /// </summary>
        public int StopPendingTimeout { get; set; } = 30000;

        /// <summary>
        /// 获取服务组件方提供的运行实例
        /// </summary>
        public IServiceComponent ServiceInstance { get; private set; }

        /// <summary>
        /// 获取依赖上下文对象实例
        /// </summary>
        public RoleDependentContext DependentContext => _dependentContext;

        /// <summary>
        /// 与该项对应的服务提供方
        /// </summary>
        public IServiceProvider Provider { get; }

        /// <summary>
        /// Built in the constructor with OnServiceMessage as its message sink, so whatever the
        /// component reports through it ends up in this item's log and Message event; it is passed
        /// to DoWork and to ShowControlPanel.
        /// </summary>
        public ServiceContext ServiceContext { get; private set; }

        /// <summary>
        /// 表示服务运行状态
        /// </summary>
        public ServiceState Status
        {
            get => _status;
            private set => _status = value;
        }

        /// <summary>
        /// 服务启动类型
        /// </summary>
        public StartType StartType => MetaData.StartType;

        /// <summary>
        /// 服务运行阶段状态变化事件
        /// </summary>
        public event EventHandler<StateEventArgs> StatusChanged;

        /// <summary>
        /// 服务消息事件
        /// </summary>
        public event EventHandler<MessageEventArgs> Message;

        #region 内部成员

        /// <summary>
        /// Handed to the observer's data source together with a getter for _status; ReportStatus
        /// sets it on every real status change.
        /// </summary>
        private readonly AutoResetEvent _statusEvent = new AutoResetEvent(false);
        /// <summary>
        /// Starts as an already completed task holding OK, so Stop before any Start finds it
        /// completed and returns OK instead of touching a missing task or token source.
        /// </summary>
        private Task<IActionResult> _workingTask =Task.FromResult((IActionResult)ActionResult.OK);
        /// <summary>
        /// Replaced on each Start after the previous source is disposed, because a cancelled source
        /// cannot be reused for a new run.
        /// </summary>
        private CancellationTokenSource _cts;
        private ServiceState _status;
        private readonly Observer<ServiceState> _observer;

        /// <summary>
        /// Bounded log: OnServiceMessage drops the oldest entry once the list holds more than 1000.
        /// </summary>
        private readonly List<LogMessage> _messages = new List<LogMessage>();
        private readonly RoleDependentContext _dependentContext;
        private readonly IObjectStorage _objectStorage;

        public IReadOnlyList<LogMessage> Messages => _messages;

        #endregion

        /// <summary>
        /// MetaData is assigned first because RoleDependentContext reads it from this item in its
        /// own constructor; Provider is looked up here, and CreateServiceInstance checks whether
        /// that lookup came back null.
        /// </summary>
        public ContainerItem(IServiceContainer container, ServiceMeta metaData)
        {
            MetaData = metaData;
            Provider = container.Registry.GetProvider(metaData.ProviderId);
            _messages = new List<LogMessage>();
            _dependentContext = new RoleDependentContext(container, this);
            _objectStorage = container.GetObjectStorage(this);

            ServiceContext = new ServiceContext(this, _dependentContext, OnServiceMessage);
            var dataSource = new EventWaitHandleSource<ServiceState>(_statusEvent, () => _status);
            _observer = new Observer<ServiceState>(dataSource);
        }

        /// <summary>
        /// 创建服务实例
        /// </summary>
        /// <returns></returns>
        public IActionResult CreateServiceInstance()
        {
            // With no provider a NullService stands in, so ServiceInstance is not null but throws
            // if DoWork runs; Status is set directly rather than through ReportStatus, so no
            // StatusChanged event or observer signal follows.
            if (Provider == null)
            {
                ServiceInstance = new NullService();
                this.Status = ServiceState.Error;
                this.OnServiceMessage("未找到服务提供方", MessageLevel.Error);
                return new ActionResult(-1, "未找到服务提供方");
            }
            // A metadata entry without a provider name takes the provider's own name.
            if (MetaData.ProviderName==null)
            {
                MetaData.ProviderName = Provider.ProviderInfo.Name;
            }
            // On failure ServiceInstance keeps its previous value and no config is loaded.
            var createInstanceResult = Provider.CreateInstance(this);
            if (!createInstanceResult.Success)
            {
                return createInstanceResult;
            }

            ServiceInstance = createInstanceResult.Data;
            // Config is loaded right after creation, so a configurable instance holds its stored
            // data before InitDependents or Start.
            LoadConfig();
            return ActionResult.OK;
        }

        /// <summary>
        /// 初始化依赖状态信息
        /// </summary>
        public void InitDependents()
        {
            // Rebuilds the dependency slots from the instance's declared dependencies; before
            // CreateServiceInstance succeeds there is no instance and the slots end up empty.
            _dependentContext.UpdateFromInstance();
        }

        public IActionResult SetRoleDependent(string depId, ContainerItem selectedItem)
        {
            return _dependentContext.SetRoleDependent(depId, selectedItem);
        }

        /// <summary>
        /// Start reports StartPending and, when the work ends, Stopped; it never reports Running
        /// itself, and Stop accepts only Running.
        /// </summary>
        public IActionResult Start()
        {
            CheckNotDisposed();

            // A second Start while running or starting returns OK without launching another
            // worker; this check comes before the disabled check, so a disabled item that is
            // already Running also gets OK.
            if (Status == ServiceState.Running || Status == ServiceState.StartPending)
            {
                return ActionResult.OK;
            }

            if (MetaData.StartType==StartType.Disable)
            {
                return new ActionResult(-2, "服务已禁用");
            }

            // Only Stopped or Error may start; for example StopPending returns -1.
            if (Status != ServiceState.Error && Status!=ServiceState.Stopped)
            {
                return new ActionResult(-1, "服务状态不正确");
            }

            try
            {
                //先启动观察器。
                _observer.Start();
                ReportStatus(ServiceState.StartPending);

                // A failed check reports Stopped and passes on the check's own code, -1, -2 or -3,
                // while the observer started above keeps running.
                var checkResult = CheckDependents();
                if (!checkResult.Success)
                {
                    ReportStatus(ServiceState.Stopped);
                    return checkResult;
                }

                _cts?.Dispose();
                _cts = new CancellationTokenSource();
                // DoWork runs until cancelled: it gets a thread of its own, not one of the pool's.
                _workingTask = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        return ServiceInstance.DoWork(ServiceContext, _cts.Token);
                    }
                    catch (Exception e)
                    {
                        OnServiceMessage($"{e}", MessageLevel.Error);
                        OnServiceMessage("服务异常停止->" + e.Message, MessageLevel.Error);

                        return new ActionResult(-99, "服务遇到未处理的异常", e);

                    }
                    finally
                    {
                        // Runs whether DoWork returns or throws: Stopped is reported, then the
                        // observer stops, so WaitingForStatus returns false until the next Start.
                        ReportStatus(ServiceState.Stopped);

                        //停止观察器。
                        _observer.Stop();
                    }
                }, TaskCreationOptions.LongRunning);

                // OK means the worker was scheduled, not that the service runs or succeeds.
                return ActionResult.OK;
            }
            catch (Exception e)
            {
                // Covers failures while starting the observer, checking dependencies or scheduling
                // the task.
                return new ActionResult(-99, e);
            }
        }

        public Task<IActionResult> StartAsync()
        {
            // Runs the synchronous Start on a thread-pool thread.
            return Task.Run(Start);
        }

        public IActionResult Stop()
        {
            CheckNotDisposed();
            // A finished worker, or the initial completed task before any Start, means there is
            // nothing to stop.
            if (_workingTask.IsCompleted)
            {
                return ActionResult.OK;
            }

            // A live worker in any other state, for example StartPending, gets -1 and is not
            // cancelled.
            if (Status != ServiceState.Running)
            {
                return new ActionResult(-1, "未处于Running状态");
            }

            // Cancellation is only requested; the wait lasts up to StopPendingTimeout
            // milliseconds, 30000 by default, and OK is returned even when the wait times out,
            // with Stopped reported later by the worker's finally block.
            ReportStatus(ServiceState.StopPending);
            _cts.Cancel(false);
            _workingTask.Wait(StopPendingTimeout);

            return ActionResult.OK;

        }

        public Task<IActionResult> StopAsync()
        {
            return Task.Run(Stop);
        }

        /// <summary>
        /// SaveConfig, LoadConfig and ApplyConfigData act only on instances that implement
        /// IConfigurable; any other instance, or a null one, returns OK without touching storage.
        /// </summary>
        public IActionResult SaveConfig()
        {
            if (this.ServiceInstance is IConfigurable c)
            {
                return c.GetConfigData().Save(_objectStorage);
            }
            return ActionResult.OK;
        }

        public IActionResult LoadConfig()
        {
            if (this.ServiceInstance is IConfigurable c)
            {
                return c.GetConfigData().Load(_objectStorage);
            }
            return ActionResult.OK;
        }

        public IActionResult ApplyConfigData()
        {
            if (this.ServiceInstance is IConfigurable c)
            {
                return c.ApplyConfigData();
            }
            return ActionResult.OK;

        }

        #region IObjectStorage接口
        /// <summary>
        /// Pass-through to the object storage the container gave this item.
        /// </summary>
        public IActionResult<T> LoadObject<T>(string key) => _objectStorage.Fetch<T>(key);
        public IActionResult SaveObject<T>(string key, T obj) => _objectStorage.Save(key, obj);
        public IActionResult PopulateObject(string key, object obj) => _objectStorage.PopulateObject(key, obj);

        #endregion

        #region 控制台交互

        /// <summary>
        /// 如实现了<see cref="IControlPanel"/>，则打开控制台交互界面
        /// </summary>
        /// <returns></returns>
        public IActionResult ShowControlPanel()
        {
            // Checks only that an instance was created, not that it is Running, so a stopped
            // service with an instance can still open its panel.
            if (ServiceInstance == null)
            {
                return new ActionResult(-1, "服务未启动");
            }

            if (ServiceInstance is IControlPanel cp)
            {
                return cp.ShowControlPanel(ServiceContext);
            }
            return new ActionResult(-1, "无控制面板接口");
        }

        #endregion

        /// <summary>
        /// Returns false at once when no run is active, before Start or after the worker finished;
        /// otherwise it waits on the observation handle for up to timeout and disposes the handle
        /// afterwards.
        /// </summary>
        public bool WaitingForStatus(ServiceState state, int timeout)
        {
            if (_observer.IsRunning==false)
            {
                return false;
            }
            using (var handle = _observer.Observe(state))
            {
                return handle.Wait(timeout);
            }
        }

        /// <summary>
        /// Same as the single-state overload, with a list of states to observe.
        /// </summary>
        public bool WaitingForStatus(ServiceState[] stateList, int timeout)
        {
            if (_observer.IsRunning == false)
            {
                return false;
            }
            using (var handle = _observer.Observe(stateList))
            {
                return handle.Wait(timeout);
            }
        }

        private IActionResult CheckDependents()
        {
            return _dependentContext.CheckDependents();
        }


        /// <summary>
        /// A report equal to the current status is ignored, so no duplicate event fires; otherwise
        /// the wait handle is signalled, the old state is kept for the event, the new state is
        /// stored and StatusChanged is raised.
        /// </summary>
        internal void ReportStatus(ServiceState status)
        {
            if (_status == status)
            {
                return;
            }

            _statusEvent.Set();
            var from = _status;
            _status = status;

            OnServiceStatusChanged(new StateEventArgs(this, from, _status));
        }

        private void OnServiceStatusChanged(StateEventArgs e)
        {
            try
            {
                // Stopped and Running also log a trace line before handlers run; any exception
                // from a handler is caught and logged as an error rather than reaching
                // ReportStatus's caller, such as the worker's finally block.
                switch (e.ToStatus)
                {
                    case ServiceState.Stopped:
                        OnServiceMessage("服务已停止", MessageLevel.Trace);
                        break;
                    case ServiceState.Running:
                        OnServiceMessage("服务已启动", MessageLevel.Trace);
                        break;
                }
                StatusChanged?.Invoke(this, e);
            }
            catch
            {
                OnServiceMessage("OnServiceStateChanged Exception", MessageLevel.Error);
            }
        }

        private void OnServiceMessage(string message, MessageLevel level = MessageLevel.Info)
        {
            // With more than 1000 entries the oldest is removed before adding, so the list tops
            // out at 1001: 1001 entries drop to 1000, then the new one makes 1001 again. Message
            // handlers run synchronously on the calling thread, which may be the worker's.
            if (_messages.Count > 1000)
                _messages.RemoveAt(0);

            var msg = new LogMessage(Name, message, level);
            _messages.Add(msg);
            Message?.Invoke(this, new MessageEventArgs(this, msg));
        }

        #region IDisposable实现

        private bool _disposed = false;

        /// <summary>
        /// Only Start and Stop call this, so the other members still run after Dispose.
        /// </summary>
        protected void CheckNotDisposed() { if (IsDisposed) throw new ObjectDisposedException(this.GetType().Name); }

        public bool IsDisposed => _disposed;

        /// <summary>
        /// Disposes the observer on the first explicit Dispose; later calls do nothing, and a
        /// finalizer run (disposing false) touches no managed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _observer.Dispose();
            }

            _disposed = true;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ContainerItem() { Dispose(false); }

        #endregion
    }
}
