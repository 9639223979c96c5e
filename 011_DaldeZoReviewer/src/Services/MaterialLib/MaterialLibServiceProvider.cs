/*
 * Lets the service framework create a MaterialLibService for a container item, registered under
 * the provider name 资料库管理.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.MaterialLib
{
    [ServiceProvider("资料库管理")]
    [ProviderVersion("1.0.0.0")]
    public class MaterialLibServiceProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new MaterialLibService(containerItem));
    }
}
