/*
 * Registers the file camera as a service provider whose factory builds a FileCameraService for
 * each container item.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services.FileCamera
{
    [ServiceProvider("文件相机")]
    [ProviderVersion("1.0.0.0")]
    internal class FileCameraProvider : ServiceProvider
    {
        /// <summary>
        /// Always returns a successful result; the service is not started here.
        /// </summary>
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem) => new ActionResult<IServiceComponent>(new FileCameraService(containerItem));
    }
}
