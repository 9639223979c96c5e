/*
 * Holds the settings for a pool of preallocated images, which are the image count, width, height
 * and whether new images may be made. Also provides the factory the service host calls to create
 * an ImagePoolService for a container item.
 */
using System.Drawing.Design;

using SysaLix.Service;
using SysaLix.Common;
using SysaLix.Imaging;

using DaldeZo.Core;
using DaldeZo.Common;

namespace DaldeZo.ImageGrabServer.Services.LargeImagePool
{
    /// <summary>
    /// ImagePoolService reads these values once, when DoWork builds the pool. Its ApplyConfigData
    /// does nothing, so an edit takes effect only when DoWork runs again.
    /// </summary>
    public class ImagePoolConfig : ConfigDataBase
    {
        public int Count { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool AllowCreateNew { get; set; }
    }
    [ServiceProvider("图像缓冲池")]
    [ProviderVersion("1.0.0.0")]
    public class ImagePoolProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(
                serviceInstance: new ImagePoolService(containerItem)
            );
        }
    }
}
