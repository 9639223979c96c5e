/*
 * Runs distributed inspection for remote callers. DoWork resolves the material library, picks an
 * optional IFlawFilter from the service container, starts the shared BlockContextInspector and
 * hosts the service until cancellation. On the way out it cancels every task and the inspector.
 * StartInspect creates an InspectionTask keyed by TaskId; the other calls look the task up by id,
 * forward to it, and answer -1 when it is missing.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using DaldeZo.Common.Dto;
using DaldeZo.Core.Inspector;
using DaldeZo.Core.Services;
using DaldeZo.InspectorServer.Services.MaterialLib;
using DaldeZo.Network.WCF;
using FlawInspector;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using SysaLix.Service;

namespace DaldeZo.InspectorServer.Services.InspectorServer
{
    /// <summary>
    /// 分布式检测服务: hosts IInspectorServer over WCF at the config's Uri while it runs. One
    /// BlockContextInspector is shared by every task; each StartInspect runs one InspectionTask,
    /// kept by its TaskId for the caller to follow, pop, confirm and cancel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    internal sealed class InspectorService : ServiceComponentBase, IConfigurable, IInspectorService
    {
        /// <summary>
        /// Tasks stay here after they finish. Only a failed start, Clear or the service stopping
        /// removes them; Cancel does not.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, InspectionTask> _tasks = new ConcurrentDictionary<Guid, InspectionTask>();
        private ServiceContext _context;
        private IMaterialLib2 _materialLib;
        /// <summary>
        /// Non-null only while DoWork runs. StartInspect copies it into a local once, so a stop
        /// during the call does not change the inspector it uses.
        /// </summary>
        private BlockContextInspector _inspector;

        public ContainerItem ContainerItem { get; }

        public InspectorServerConfig Config { get; } = new InspectorServerConfig();

        public string Name => ContainerItem.Name;

        public InspectorService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = new[]
            {
                new RoleDependent("0", "MaterialLib", "MaterialLib", typeof(IMaterialLib2)),
            };
            RoleInterfaces = new[] { typeof(IInspectorService) };
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;
            var materialLib = context.GetRole<IMaterialLib2>("0");
            if (!materialLib.Success) return materialLib;
            _materialLib = materialLib.Data;

            // The AI flaw filter is used when such a service is in the service set.
            var filter = context.ServiceContainer.QueryService(typeof(IFlawFilter))
                .Select(d => d.ServiceInstance?.GetInterface(typeof(IFlawFilter)) as IFlawFilter)
                .FirstOrDefault(d => d != null);
            // The thread count falls back to 32 when the config leaves it unset. The filter is
            // null when no service offers IFlawFilter.
            _inspector = new BlockContextInspector(Config.ProcessCenterThreads ?? 32, filter, Config.UseCUDA);
            _inspector.Start();
            try
            {
                // The host is disposed on leaving the block, also when its start fails.
                using (var host = new ServiceHost<IInspectorServer>(this, Config.Uri))
                {
                    var result = host.Start();
                    if (!result.Success)
                    {
                        context.OutputMessage($"服务启动失败: {result.Message}", MessageLevel.Error);
                        return result;
                    }
                    context.OutputMessage($"检测服务已启动->{Config.Uri}");
                    context.ReportStatus(ServiceState.Running);
                    // Blocks the service thread until the container cancels the token.
                    cancellationToken.WaitHandle.WaitOne();
                    host.Stop();
                }
            }
            finally
            {
                // Runs on every exit, including a failed start or an exception, so tasks are
                // cancelled before the inspector they use.
                Clear();
                _inspector.Cancel();
                // With the field null, StartInspect refuses new tasks.
                _inspector = null;
            }
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData() => ActionResult.OK;

        #region IInspectorServer

        public ActionResult GetBuildTime(out string buildTime)
        {
            buildTime = Algorithm.GetBuildTime();
            return ActionResult.OK;
        }

        /// <summary>
        /// Has no effect; a call only reaches the service and returns.
        /// </summary>
        public void Keep()
        {
        }

        /// <summary>
        /// Copies three counters into a new InspectionInfo; an unknown id leaves status null.
        /// </summary>
        public ActionResult GetTaskStatus(Guid taskId, out InspectionInfo status)
        {
            status = null;
            if (!_tasks.TryGetValue(taskId, out var task))
                return new ActionResult(-1, "任务不存在");
            status = new InspectionInfo
            {
                BlockPulledCount = task.BlockPulledCount,
                BlocksProcessed = task.BlocksProcessed,
                ResultPopped = task.ResultPopped,
            };
            return ActionResult.OK;
        }

        /// <summary>
        /// Returns once every block of the board has been pulled from the image server; the
        /// results can be popped meanwhile. A task that fails to start is dropped again.
        /// </summary>
        public ActionResult StartInspect(InspectionCommand command)
        {
            var inspector = _inspector;
            if (inspector == null)
                return new ActionResult(-1, "服务未启动");
            // TaskInfo combines the caller's command with this service's config.
            var task = new InspectionTask(_context, _materialLib, new TaskInfo(command, Config), inspector);
            // On a duplicate TaskId the new task is disposed and never started.
            if (!_tasks.TryAdd(task.TaskId, task))
            {
                task.Dispose();
                return new ActionResult(-1, "任务已存在");
            }
            var result = task.StartAndWaitPushFinished();
            // The task is disposed here only if this call still removes it. A task that a
            // concurrent Clear already took is therefore not disposed twice.
            if (!result.Success && _tasks.TryRemove(task.TaskId, out _))
            {
                _context.OutputMessage($"检测失败->{result.Message}", MessageLevel.Warning);
                task.Dispose();
            }
            // A typed result (the material's) goes back to the caller as a plain one.
            return new ActionResult(result);
        }

        public ActionResult PopResult(Guid taskId, out BlockResult blockResult, out bool isFinished)
        {
            blockResult = null;
            isFinished = false;
            if (!_tasks.TryGetValue(taskId, out var task))
                return new ActionResult(-1, "任务不存在");
            // The task decides blockResult and isFinished; for an unknown id they stay null and
            // false.
            return task.PopResult(out blockResult, out isFinished);
        }

        public ActionResult Confirm(Guid taskId, string blockId)
        {
            if (!_tasks.TryGetValue(taskId, out var task))
                return new ActionResult(-1, "任务不存在");
            return task.Confirm(blockId);
        }

        public ActionResult Cancel(Guid taskId)
        {
            if (!_tasks.TryGetValue(taskId, out var task))
                return new ActionResult(-1, "任务不存在");
            return task.Cancel();
        }

        /// <summary>
        /// Cancels and drops every task.
        /// </summary>
        public ActionResult Clear()
        {
            // Works on a snapshot of the keys. TryRemove skips tasks another call has removed
            // meanwhile, so each task is cancelled and disposed only once here.
            foreach (var taskId in _tasks.Keys.ToArray())
            {
                if (_tasks.TryRemove(taskId, out var task))
                {
                    task.Cancel();
                    task.Dispose();
                }
            }
            return ActionResult.OK;
        }

        /// <summary>
        /// Saves the CAD image of the material's full CAD inside the rectangle as a bitmap file.
        /// </summary>
        public ActionResult ExportFlawCadImage(ExportFlawCadImageCommand command)
        {
            try
            {
                var material = _materialLib.GetMaterialContext(command.MaterialNameItem);
                if (!material.Success) return new ActionResult(material);
                var cadRaw = material.Data.CadRaw;
                // Clips the request to the CAD image: (900, 900, 300, 300) on a 1000×1000 image
                // becomes (900, 900, 100, 100). A rectangle lying apart from the image gives
                // Rectangle.Empty and the -1 answer.
                var rect = Rectangle.Intersect(command.Rectangle, new Rectangle(0, 0, cadRaw.Width, cadRaw.Height));
                if (rect.IsEmpty) return new ActionResult(-1, "区域不在资料图像内");
                // The clipped copy is disposed after saving. Exceptions from the lookup, copy or
                // save return -1 with the message.
                using (var image = cadRaw.CloneData(rect.X, rect.Y, rect.Width, rect.Height))
                    image.SaveToBitmapFile(command.ExportFileName);
                return ActionResult.OK;
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads the service's saved config again.
        /// </summary>
        public ActionResult Update() => new ActionResult(ContainerItem.LoadConfig());

        #endregion
    }
}
