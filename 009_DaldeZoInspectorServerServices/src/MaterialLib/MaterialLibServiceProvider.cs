/*
 * Provider, marked with the ServiceProvider attribute, that builds a new MaterialLibService for
 * each container item passed to CreateInstance.
 */
using SysaLix.Common;
using SysaLix.Service;


namespace DaldeZo.InspectorServer.Services.MaterialLib
{
    [ServiceProvider("资料库管理"), ProviderVersion("1.0.0.0")]
    public class MaterialLibServiceProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new MaterialLibService(containerItem));
        }

    }

}
