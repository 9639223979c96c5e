/*
 * Lets the service framework create a VrsOutputService for a container item, registered under the
 * provider name VRS输出服务.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.VrsOutput
{
    [ServiceProvider("VRS输出服务")]
    [ProviderVersion("1.0.0.0")]
    public class VrsOutputServiceProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new VrsOutputService(containerItem));
    }
}
