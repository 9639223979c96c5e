/*
 * Copies an image into a new SharedBitmapData of the same size and format, either unnamed or under
 * a given block name, and returns it filled.
 */
namespace SysaLix.Imaging
{
    /// <summary>
    /// 为共享内存提供扩展方法
    /// </summary>
    public static class SharedBitmapExt
    {
        /// <summary>
        /// 创建当前图像对象的共享副本
        /// </summary>
        /// <param name="data">源图像对象</param>
        /// <param name="aligned">是否需要4字节对齐（非连续数据块专用）</param>
        /// <returns></returns>
        public static SharedBitmapData CreateSharedData(this IBitmapSource data, bool aligned = true)
        {
            // The block takes the source's width, height and format, so the whole-image copy below
            // fits it. aligned only affects the block's stride.
            var shared = new SharedBitmapData(data.Width, data.Height, data.PixelFormat, aligned);
            data.CopyPixelsTo(shared);
            return shared;
        }

        /// <summary>
        /// 创建当前图像对象的共享副本
        /// </summary>
        /// <param name="data">源图像对象</param>
        /// <param name="name">共享块名称</param>
        /// <param name="aligned">是否需要4字节对齐（非连续数据块专用）</param>
        /// <returns></returns>
        public static SharedBitmapData CreateSharedData(this IBitmapSource data, string name, bool aligned = true)
        {
            // The name is passed on to the shared block, so the rules for it are those of
            // SharedBitmapData.
            var shared = new SharedBitmapData(name, data.Width, data.Height, data.PixelFormat, aligned);
            data.CopyPixelsTo(shared);
            return shared;
        }
    }
}
