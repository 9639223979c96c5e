/*
 * TryGet asks the pool for a bitmap of the given size and pixel format and returns whether one was
 * obtained.
 */
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 图像内存池接口
    /// </summary>
    public interface IImagePoolService : IRoleInterface
    {
        bool TryGet(int width, int height, SysaLix.Imaging.PixelFormatInfo pixelFormat, out SysaLix.Imaging.IBitmapData bitmapData);
    }
}
