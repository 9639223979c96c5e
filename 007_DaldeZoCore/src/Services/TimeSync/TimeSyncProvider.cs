/*
 * Service provider registered under a display name; each CreateInstance call wraps a new
 * TimeSyncService bound to the given container item in an ActionResult.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Core.Services.TimeSync
{
    [ServiceProvider("系统时间同步服务")]
    [ProviderVersion("1.0.0.0")]
    class TimeSyncProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new TimeSyncService(containerItem));
        }
    }
}
