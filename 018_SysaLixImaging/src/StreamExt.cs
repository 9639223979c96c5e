/*
 * Wraps images in readable streams and reads images back from streams. BitmapDataStream serves
 * objects that have their own memory, and BitmapSourceStream serves any source with a chosen
 * alignment. CopyToStream picks between the two. CreateBitmapStreamReader works in the reverse
 * direction, reading raw row data from a Stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using SysaLix.Imaging.StreamData;

namespace SysaLix.Imaging
{
    /// <summary>
    /// 为数据流读取提供扩展方法
    /// </summary>
    public static class StreamExt
    {
        /// <summary>
        /// 创建一个指定对象的数据流
        /// </summary>
        /// <param name="data">源数据对象</param>
        /// <returns>数据流对象</returns>
        public static BitmapDataStream ToDataStream(this IBitmapData data)
        {
            return new BitmapDataStream(data);
        }

        /// <summary>
        /// 创建一个图像源的数据流
        /// </summary>
        /// <param name="data">源图像对象</param>
        /// <param name="aligned">是否按4字节对齐</param>
        /// <returns>数据流对象</returns>
        public static BitmapSourceStream ToSourceStream(this IBitmapSource data, bool aligned)
        {
            return new BitmapSourceStream(data, aligned);
        }


        /// <summary>
        /// 将图像数据复制到输出流
        /// </summary>
        /// <param name="data">源图像</param>
        /// <param name="stream">输出流</param>
        /// <param name="aligned">是否按4字节对齐（无效作用在BitmapData对象时候）[false]</param>
        public static void CopyToStream(this IBitmapSource data, Stream stream, bool aligned = false)
        {
            using Stream stream1 = (data is IBitmapData bitmapData)
                    ? new BitmapDataStream(bitmapData)
                    : (Stream)new BitmapSourceStream(data, aligned);

            // BitmapDataStream takes no alignment, so aligned only shapes a BitmapSourceStream and
            // this buffer size, e.g. width 10 at 3 bytes per pixel, unaligned, gives 30.
            var stride = data.PixelFormat.GetStride(data.Width, aligned);

            // Stream.CopyTo's second argument is the buffer size, here one row in bytes.
            stream1.CopyTo(stream, stride);
        }
        
        /// <summary>
        /// 从一个流创建一个位图流读取对象
        /// </summary>
        /// <param name="stream">源数据流</param>
        /// <param name="width">宽</param>
        /// <param name="height">高</param>
        /// <param name="stride">一行数据长度（含对齐数据）</param>
        /// <param name="pixelFormat">像素格式</param>
        /// <returns>位图流读取对象</returns>
        public static BitmapStreamReader CreateBitmapStreamReader(this Stream stream, int width, int height, int stride, PixelFormatInfo pixelFormat)
        {
           // Every reader created here gets false as its last constructor argument.
           return new BitmapStreamReader(stream, width, height, stride, pixelFormat, false);
        }
    }
}
