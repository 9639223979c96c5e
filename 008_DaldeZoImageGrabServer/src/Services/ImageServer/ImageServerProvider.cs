/*
 * Plugs the image service into the service container: each CreateInstance call wraps a new
 * ImageService for the given container item in a successful result.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services.ImageServer
{
    [ServiceProvider("图像数据源服务")]
    [ProviderVersion("1.0.0.0")]
    public class ImageServerProvider: ServiceProvider
    {
        /// <inheritdoc />
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new ImageService(containerItem));
        }
    }
}
