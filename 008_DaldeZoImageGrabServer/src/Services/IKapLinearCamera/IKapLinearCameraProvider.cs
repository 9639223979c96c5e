/*
 * Registers the linear camera service with the service host; each CreateInstance call builds a new
 * KapLinearCameraService for the given container item and reports success.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services.IKapLinearCamera;

[ProviderVersion("1.0.0.0")]
[ServiceProvider("埃科线阵相机")]
internal class IKapLinearCameraProvider : ServiceProvider
{
    public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
    {
        return new ActionResult<IServiceComponent>(new KapLinearCameraService(containerItem));
    }
}
