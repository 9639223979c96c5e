/*
 * Registers the distributed inspection service with the service host. CreateInstance builds an
 * InspectorService from the container item and returns it wrapped in an ActionResult.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.InspectorServer.Services.InspectorServer
{
    [ServiceProvider("分布式检测服务")]
    [ProviderVersion("1.0.0.0")]
    public class InspectorServerProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem) =>
            new ActionResult<IServiceComponent>(new InspectorService(containerItem));
    }
}
