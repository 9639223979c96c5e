using System;
using System.Text;

namespace SysaLix.Imaging
{
    public static class ConverterExt
    {
        /// <summary>
        /// 创建转换后的一份副本
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dstFormat"></param>
        /// <returns></returns>
        public static BitmapData Convert(this IBitmapSource source, PixelFormatInfo dstFormat)
        {
            // Delegates with aligned set to true.
            return Convert(source, dstFormat, true);
        }


        /// <summary>
        /// 创建转换后的一份副本
        /// </summary>
        /// <param name="source"></param>
        /// <param name="dstFormat"></param>
        /// <param name="aligned"></param>
        /// <returns></returns>
        public static BitmapData Convert(this IBitmapSource source, PixelFormatInfo dstFormat, bool aligned)
        {
            // An equal format skips conversion and clones with the aligned argument.
            if (source.PixelFormat == dstFormat)
                return source.CloneData(aligned);
            // The converter is disposed once the converted copy is made.
            using (var converter = source.CreateConverter(dstFormat))
                return converter.CloneData(aligned);
        }

        /// <summary>
        /// Converts with a caller-supplied converter into a new buffer; the caller keeps ownership
        /// of the converter.
        /// </summary>
        public static BitmapData Convert(this IBitmapSource source, PixelFormatInfo dstFormat, IBitmapDataConverter converter,
            bool aligned = true)
        {
            if (source.PixelFormat == dstFormat)
                return source.CloneData(aligned);
            BitmapData data = null;
            try
            {
                // The output buffer follows the aligned argument.
                data = new BitmapData(source.Width, source.Height, dstFormat, aligned);
                converter.Convert(source, source.GetRect(), new CopyDst(data.Scan0, data.Stride, 0, 0), dstFormat);
                return data;
            }
            catch
            {
                // Frees the partly written output before rethrowing.
                data?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 创建转换器
        /// </summary>
        /// <param name="data">源图像对象</param>
        /// <param name="targetFormat">目标格式（使用系统默认的转换器）</param>
        /// <returns>转换器对象。</returns>
        public static BitmapConverter CreateConverter(this IBitmapSource data, PixelFormatInfo targetFormat)
        {
            // Uses the system's default converter.
            return new BitmapConverter(data, targetFormat);
        }

        /// <summary>
        /// 创建转换器
        /// </summary>
        /// <param name="data">源图像对象</param>
        /// <param name="targetFormat">目标格式</param>
        /// <param name="converter">转换器</param>
        /// <returns>转换器对象。</returns>
        public static BitmapConverter CreateConverter(this IBitmapSource data, PixelFormatInfo targetFormat,
            IBitmapDataConverter converter)
        {
            return new BitmapConverter(data, targetFormat, converter);
        }
    }
}
