/*
 * Converts an image region to BGRA_8U one row at a time. Each source row is copied into a pinned
 * buffer and read as TIn pixels, and each pixel is passed to the subclass's MapperColor together
 * with the matching output pixel.
 */
using System;
using SysaLix.Imaging.Exceptions;

namespace SysaLix.Imaging.PixelMapper
{
    /// <summary>
    /// 把 TIn 像素逐个映射为 BGRA_8U 颜色的转换器（用于显示调色）
    /// </summary>
    public abstract class MapperBase<TIn> : IBitmapDataConverter where TIn : unmanaged, IPixel
    {
        public abstract void MapperColor(ref TIn input, ref BGRA_8U output);

        public unsafe void Convert(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            if (dstFormat != PixelFormatInfo.BGRA_8U)
                throw new FormatNotSupportedException($"{GetType().Name} writes BGRA_8U only, not {dstFormat}");
            // Only the pixel size is checked, not the format itself.
            if (source.BytesPerPixel != sizeof(TIn))
                throw new FormatNotSupportedException($"{GetType().Name} cannot read {source.PixelFormat}");

            // One row buffer is reused for every row.
            var line = new byte[srcRect.Width * sizeof(TIn)];
            fixed (byte* pLine = line)
            {
                var input = new Span<TIn>(pLine, srcRect.Width);
                for (int y = 0; y < srcRect.Height; y++)
                {
                    source.CopyPixelsTo(new Rect(srcRect.X, srcRect.Y + y, srcRect.Width, 1), new CopyDst(pLine, line.Length));
                    // Output row y is counted from the target's start, not from srcRect.Y.
                    var output = target.GetSpan<BGRA_8U>(0, y, srcRect.Width);
                    for (int x = 0; x < input.Length; x++)
                        MapperColor(ref input[x], ref output[x]);
                }
            }
        }
    }
}
