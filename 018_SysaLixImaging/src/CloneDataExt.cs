/*
 * Makes owned copies of a bitmap source, either whole or a rectangle of it. The copy is either a
 * BitmapData in the source's format or a typed BitmapData<TPixel>. Each method allocates a target
 * sized to the requested area, copies into it through CopyPixelsTo, and returns it. If the copy
 * throws after allocation, the new buffer is disposed before the exception is rethrown. The caller
 * receives either the copy or the exception, never a leaked buffer.
 */
using SysaLix.Imaging.Generics;
using System;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 提供携带数据副本的扩展方法
    /// </summary>
    public static class CloneDataExt
    {
        #region CloneData
        /// <summary>
        /// 创建当前图像对象的一份副本(按源图像大小)
        /// </summary>
        /// <param name="source">源图像对象</param>
        /// <param name="aligned">是否按4字节步幅对齐[true]</param>
        /// <returns>副本对象</returns>
        public static BitmapData CloneData(this IBitmapSource source, bool aligned = true)
        {
            // Declared outside the try so the catch can dispose a buffer created before the
            // failure. It stays null if the constructor itself throws.
            BitmapData data = null;
            try
            {
                data = new BitmapData(source.Width, source.Height, source.PixelFormat, aligned);
                // Copies the full source into the buffer's Scan0 and Stride, which may differ from
                // the source's stride when aligned is true.
                source.CopyPixelsTo(data);
                return data;
            }
            catch
            {
                data?.Dispose();
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        /// <summary>
        /// 复制到副本对象(指定复制区域)
        /// </summary>
        /// <param name="source">源图像对象</param>
        /// <param name="srcX">源复制区域X</param>
        /// <param name="srcY">源复制区域Y</param>
        /// <param name="width">源复制区域宽度</param>
        /// <param name="height">源复制区域高度</param>
        /// <param name="aligned">是否按4字节步幅对齐[true]</param>
        /// <returns>副本对象</returns>
        public static BitmapData CloneData(this IBitmapSource source, int srcX, int srcY, int width, int height, bool aligned = true)
        {
            BitmapData data = null;
            try
            {
                // The buffer gets the rectangle's size, and the pixel at (srcX, srcY) lands at the
                // buffer's (0,0).
                data = new BitmapData(width, height, source.PixelFormat, aligned);
                source.CopyPixelsTo(data, new Rect(srcX, srcY, width, height));
                return data;
            }
            catch
            {
                data?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 复制到副本对象(指定区域)
        /// </summary>
        /// <param name="source">源图像对象</param>
        /// <param name="srcRect">源复制区域</param>
        /// <param name="aligned">是否按4字节步幅对齐[true]</param>
        /// <returns>副本对象</returns>
        public static BitmapData CloneData(this IBitmapSource source, Rect srcRect, bool aligned = true)
        {
            BitmapData data = null;
            try
            {
                // Same steps as the overload above, with the rectangle passed as one value.
                data = new BitmapData(srcRect.Width, srcRect.Height, source.PixelFormat, aligned);
                source.CopyPixelsTo(data, srcRect);
                return data;
            }
            catch
            {
                data?.Dispose();
                throw;
            }
        }

        #region Generic Version
        /// <summary>
        /// 创建当前图像对象的一份副本(按源图像大小)
        /// </summary>
        /// <param name="source">源图像对象</param>
        /// <param name="aligned">是否按4字节步幅对齐[true]</param>
        /// <returns>副本对象</returns>
        public static unsafe BitmapData<TPixel> CloneData<TPixel>(this IBitmapSource source, bool aligned = true)
            where TPixel : unmanaged, IPixel
        {
            // No pixel format is passed here. The typed buffer's layout comes from TPixel and is
            // not compared with the source's format.
            BitmapData<TPixel> data = null;
            try
            {
                data = new BitmapData<TPixel>(source.Width, source.Height, aligned);
                // Scan0 is wrapped in an IntPtr to reach the pointer-and-stride overload of
                // CopyPixelsTo in BitmapSourceExt.
                source.CopyPixelsTo(new IntPtr(data.Scan0), data.Stride);
                return data;
            }
            catch
            {
                data?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 复制到副本对象(指定复制区域)
        /// </summary>
        /// <param name="source">源图像对象</param>
        /// <param name="srcX">源复制区域X</param>
        /// <param name="srcY">源复制区域Y</param>
        /// <param name="width">源复制区域宽度</param>
        /// <param name="height">源复制区域高度</param>
        /// <param name="aligned">是否按4字节步幅对齐[true]</param>
        /// <returns>副本对象</returns>
        public static unsafe BitmapData<TPixel> CloneData<TPixel>(this IBitmapSource source, int srcX, int srcY, int width, int height, bool aligned = true)
            where TPixel : unmanaged, IPixel
        {
            BitmapData<TPixel> data = null;
            try
            {
                data = new BitmapData<TPixel>(width, height, aligned);
                // Here Scan0 goes to CopyDst directly, without the IntPtr wrapping used above.
                source.CopyPixelsTo(new Rect(srcX, srcY, width, height), new CopyDst(data.Scan0, data.Stride));
                return data;
            }
            catch
            {
                data?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 复制到副本对象(指定区域)
        /// </summary>
        /// <param name="source">源图像对象</param>
        /// <param name="srcRect">源复制区域</param>
        /// <param name="aligned">是否按4字节步幅对齐[true]</param>
        /// <returns>副本对象</returns>
        public static unsafe BitmapData<TPixel> CloneData<TPixel>(this IBitmapSource source, Rect srcRect, bool aligned = true)
            where TPixel : unmanaged, IPixel
        {
            BitmapData<TPixel> data = null;
            try
            {
                data = new BitmapData<TPixel>(srcRect.Width, srcRect.Height, aligned);
                // Copies srcRect to (0,0) of the typed buffer.
                source.CopyPixelsTo(srcRect, new CopyDst(data.Scan0, data.Stride));
                return data;
            }
            catch
            {
                data?.Dispose();
                throw;
            }
        }
        #endregion
    }
            #endregion
}
