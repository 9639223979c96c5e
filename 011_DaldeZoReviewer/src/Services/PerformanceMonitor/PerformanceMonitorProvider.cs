using DaldeZo.Core.Services.PerformanceMonitor;
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.PerformanceMonitor
{
    /// <summary>
    /// The reviewer discovers only the providers compiled into it (ReviewerApp), so the core's
    /// performance monitor is registered here for the node and the status bar.
    /// </summary>
    [ServiceProvider("性能监视器")]
    [ProviderVersion("1.0.0.0")]
    class PerformanceMonitorProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new PerformanceMonitorService(containerItem));
    }
}
