/*
 * Service provider registered under a display name; each CreateInstance call wraps a new
 * PerformanceMonitorService bound to the given container item in an ActionResult.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Core.Services.PerformanceMonitor
{
    [ServiceProvider("性能监视器")]
    [ProviderVersion("1.0.0.0")]
    class PerformanceMonitorProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new PerformanceMonitorService(containerItem));
        }
    }
}
