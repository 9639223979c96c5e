using System;
using SysaLix.Imaging.Utility;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 为子块管理器提供扩展方法
    /// </summary>
    public static class SubBitmapDataExt
    {
        /// <summary>
        /// 创建一个子图像块管理器
        /// </summary>
        /// <param name="source">父图像对象</param>
        /// <param name="x">子图像在父图像的位置的X</param>
        /// <param name="y">子图像在父图像的位置的Y</param>
        /// <param name="width">子图像的宽度</param>
        /// <param name="height">子图像的高度</param>
        /// <returns>子图像块管理器的对象</returns>
        [Obsolete("用CreateSubRef方法替代")]
        public static SubBitmapData CreateSubBitmapData(this IBitmapData source, int x, int y, int width, int height)
        {
            // Checks that the region lies inside source before making the view.
            Validator.Check(source.Width, source.Height, x, y, width, height);
            return new SubBitmapData(source, x, y, width, height);
        }

        /// <summary>
        /// 创建一个子图像块管理器
        /// </summary>
        /// <param name="source">父图像对象</param>
        /// <param name="srcRect">子图像矩形对象</param>
        /// <returns>子图像块管理器的对象</returns>
        [Obsolete("用CreateSubRef方法替代")]
        public static SubBitmapData CreateSubBitmapData(this IBitmapData source, Rect srcRect)
        {
            Validator.Check(source.Width, source.Height, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height);
            return new SubBitmapData(source, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height);
        }

        /// <summary>
        /// 创建一个子图像块管理器
        /// </summary>
        /// <param name="source">父图像对象</param>
        /// <param name="x">子图像在父图像的位置的X</param>
        /// <param name="y">子图像在父图像的位置的Y</param>
        /// <param name="width">子图像的宽度</param>
        /// <param name="height">子图像的高度</param>
        /// <returns>子图像块管理器的对象</returns>
        public static SubBitmapData CreateSubRef(this IBitmapData source, int x, int y, int width, int height)
        {
            Validator.Check(source.Width, source.Height, x, y, width, height);
            // The view refers to source's memory, so it must not outlive source.
            return new SubBitmapData(source, x, y, width, height);
        }

        /// <summary>
        /// 创建一个子图像块管理器
        /// </summary>
        /// <param name="source">父图像对象</param>
        /// <param name="srcRect">子图像矩形对象</param>
        /// <returns>子图像块管理器的对象</returns>
        public static SubBitmapData CreateSubRef(this IBitmapData source, Rect srcRect)
        {
            Validator.Check(source.Width, source.Height, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height);
            return new SubBitmapData(source, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height);
        }



        /// <summary>
        /// 创建一个在使用完成后可以将子块像素数据替换到原始父块的子图像块管理器，
        /// 默认的源父图像缓冲区是原图像对象的指针，
        /// 如果要使用其它的缓冲区，请通过更改Scan0属性为目标缓冲区。
        /// </summary>
        /// <param name="source">父图像对象</param>
        /// <param name="x">子图像在父图像的位置的X</param>
        /// <param name="y">子图像在父图像的位置的Y</param>
        /// <param name="width">子图像的宽度</param>
        /// <param name="height">子图像的高度</param>
        /// <returns>子图像块管理器的对象</returns>
        public static SubBitmapDataRef CreateSubRefExt(this IBitmapData source, int x, int y, int width, int height)
        {
            Validator.Check(source.Width, source.Height, x, y, width, height);
            // Returns a view that can write its pixels back to the parent.
            return new SubBitmapDataRef(source, x, y, width, height);
        }

        /// <summary>
        /// 创建一个在使用完成后可以将子块像素数据替换到原始父块的子图像块管理器，
        /// 默认的源父图像缓冲区是原图像对象的指针，
        /// 如果要使用其它的缓冲区，请通过更改Scan0属性为目标缓冲区。
        /// </summary>
        /// <param name="source">父图像对象</param>
        /// <param name="srcRect">子图像矩形对象</param>
        /// <returns>子图像块管理器的对象</returns>
        public static SubBitmapDataRef CreateSubRefExt(this IBitmapData source, Rect srcRect)
        {
            Validator.Check(source.Width, source.Height, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height);
            return new SubBitmapDataRef(source, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height);
        }
    }
}
