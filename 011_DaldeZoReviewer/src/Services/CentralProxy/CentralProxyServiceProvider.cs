/*
 * Registers the central API proxy with the service host and creates a new CentralProxyService for
 * each container item.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.CentralProxy
{
    [ServiceProvider("主控API代理")]
    [ProviderVersion("1.0.0.0")]
    public class CentralProxyServiceProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new CentralProxyService(containerItem));
    }
}
