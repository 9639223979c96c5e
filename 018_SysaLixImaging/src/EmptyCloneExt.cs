namespace SysaLix.Imaging
{
    /// <summary>
    /// 提供创建空白图像的扩展方法
    /// </summary>
    public static class EmptyCloneExt
    {
        /// <summary>
        /// 创建式对象一样参数的空白图像
        /// </summary>
        /// <param name="source">源图像</param>
        /// <param name="aligned">是否需要4字节对齐（非连续数据块专用）</param>
        /// <returns></returns>
        public static BitmapData EmptyClone(this IBitmapSource source, bool aligned = true)
        {
            // The blank image has the same size and pixel format as source; no pixels are copied.
            return new BitmapData(source.Width, source.Height, source.PixelFormat, aligned);
        }

        /// <summary>
        /// 按给定的宽和高和克隆对象的参数创建空白图像
        /// </summary>
        /// <param name="source">源图像</param>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <param name="aligned">是否需要4字节对齐（非连续数据块专用）</param>
        /// <returns></returns>
        public static BitmapData EmptyClone(this IBitmapSource source, int width, int height, bool aligned = true)
        {
            // Keeps only the pixel format of source; width and height come from the arguments.
            return new BitmapData(width, height, source.PixelFormat, aligned);
        }

        /// <summary>
        /// 按给定的矩形尺寸和克隆对象的参数创建空白图像
        /// </summary>
        /// <param name="source">源图像</param>
        /// <param name="srcRect">矩形对象</param>
        /// <param name="aligned">是否需要4字节对齐（非连续数据块专用）</param>
        /// <returns></returns>
        public static BitmapData EmptyClone(this IBitmapSource source, Rect srcRect, bool aligned = true)
        {
            // Only the size of srcRect is used; its X and Y are ignored.
            return new BitmapData(srcRect.Width, srcRect.Height, source.PixelFormat, aligned);
        }
    }
}
