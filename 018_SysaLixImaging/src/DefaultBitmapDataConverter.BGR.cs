/*
 * Converts a rectangle of a bitmap source, row by row, from one pixel struct layout into another,
 * writing into memory the caller describes with a CopyDst. Each method handles one fixed pair of
 * source and destination structs. It copies one source row at a time into a stack scratch buffer
 * through BitmapSourceExt.CopyLinePixelsTo, reads that buffer and the matching destination row as
 * spans of the two structs, and passes each pixel pair to the shared DefaultPixelConverter
 * instance. No state is kept between calls. Destination rows start at target.Y and columns at
 * target.X, independent of where srcRect sits in the source.
 */
using System;

namespace SysaLix.Imaging
{
    public partial class DefaultBitmapDataConverter : IBitmapDataConverter
    {
        /// <summary>
        /// Converts srcRect of a BGR_8U source into Gray_32F pixels in target, one row per outer
        /// iteration. The per-pixel arithmetic lives in the Convert overload that takes BGR_8U and
        /// Gray_32F by reference; this method only stages rows and computes addresses.
        /// </summary>
        private unsafe static void Convert_BGR_8U_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // The scratch size comes from the whole source width, not from srcRect.Width. For
            // example, a 640-pixel-wide source gets GetStride(640, true) bytes even when srcRect
            // is only 10 pixels wide.
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            // stackalloc memory is released when the method returns, so the buffer never outlives
            // the call. It is allocated once and reused for every row rather than once per row.
            var tmpBuf = stackalloc byte[tmpStride];
            // Only Scan0 of this wrapper is used below: it passes the buffer address to
            // CopyLinePixelsTo and to the source span.
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            // Despite its name, this is the number of bytes in one destination pixel. Multiplied
            // by target.X, it gives the byte offset of the first written pixel within a
            // destination row.
            int leftDstByteOffset = dstFormat.BytesPerPixel;
            // Built once, before the loop. Every row is copied to the same buffer address, so this
            // span sees the current row's pixels on each pass without being rebuilt. Its length is
            // srcRect.Width elements, and a negative width makes the Span constructor throw
            // ArgumentOutOfRangeException.
            var srcSpan = new Span<BGR_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            // Rows are processed top to bottom. A zero or negative srcRect.Height runs no
            // iteration and leaves target unchanged.
            for (int y = 0; y < srcRect.Height; y++)
            {
                // Requests source row srcRect.Y + y with srcRect.X as the starting column. The
                // copy overwrites whatever the previous row left in the scratch buffer, so it must
                // run before this row's conversion.
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                // The row address is Scan0 + Stride * (target.Y + y) + target.X * bytes-per-pixel.
                // The long cast makes the row product 64-bit, so a large stride times a large row
                // index does not wrap an int. Example: Stride 4096, target.Y 10, y 2, target.X 5
                // and 4 bytes per pixel give 4096 * 12 + 20 = 49172. The span steps by the
                // Gray_32F struct size, so dstFormat.BytesPerPixel must match that size for the
                // start offset and element stride to agree.
                var dstSpan = new Span<Gray_32F>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                // x indexes both spans at the same position, so the n-th staged source pixel is
                // written to the n-th destination pixel of the row. A srcRect.Width of zero skips
                // this loop, but the row copy above still runs.
                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Span indexers return references, so Convert reads the staged pixel and
                    // writes directly into the target's memory. The overload is chosen at compile
                    // time from the two struct types, and Span bounds checks keep x inside both
                    // spans.
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// Same row-staging scheme as the Gray_32F variant, with RGB_8U as the destination struct.
        /// Any change of channel order between the two structs is made inside the matching Convert
        /// overload.
        /// </summary>
        private unsafe static void Convert_BGR_8U_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                // The destination span is rebuilt on every row because its address moves by Stride
                // each time. The scratch span, by contrast, stays at one address.
                var dstSpan = new Span<RGB_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_8U into RGB_16U: the structs differ in channel order and channel width. Both
        /// differences are left to Convert, while this method only moves rows and computes
        /// addresses.
        /// </summary>
        private unsafe static void Convert_BGR_8U_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            // Taken from dstFormat, not the source format, because it positions the write inside
            // the destination row. For a destination with wider pixels, the same target.X lands
            // further along in bytes.
            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<RGB_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_8U into BGR_16U keeps the named channel order and changes only the channel width.
        /// How values are scaled is decided by Convert.
        /// </summary>
        private unsafe static void Convert_BGR_8U_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // The row copy has to come before building dstSpan and converting. Converting
                // first would read the previous row's pixels, or the buffer's initial contents on
                // the first row.
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<BGR_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_8U into ARGB_8U: the destination struct has a channel the source lacks, and the
        /// value written for it comes from the Convert overload, not from this method.
        /// </summary>
        private unsafe static void Convert_BGR_8U_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                // target.Stride is used exactly as given. Any bytes in a destination row beyond
                // srcRect.Width pixels from target.X are never written here.
                var dstSpan = new Span<ARGB_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_8U into ARGB_16U: both an extra channel and a wider channel type, all handled per
        /// pixel by Convert.
        /// </summary>
        private unsafe static void Convert_BGR_8U_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<ARGB_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_8U into BGRA_8U. The fourth channel's value is whatever Convert assigns for this
        /// pair.
        /// </summary>
        private unsafe static void Convert_BGR_8U_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            // Sized by srcRect.Width, not by tmpStride, so the span covers only the pixels the
            // loop converts. The buffer itself holds a whole source row's worth of bytes.
            var srcSpan = new Span<BGR_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<BGRA_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_8U into BGRA_16U, the last of the BGR_8U source group. The body matches its siblings
        /// apart from the destination struct named in dstSpan.
        /// </summary>
        private unsafe static void Convert_BGR_8U_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                // Example: with target.X 3 and 8-byte destination pixels, writing starts 24 bytes
                // past the row base. From there the span advances by the BGRA_16U struct size per
                // element.
                var dstSpan = new Span<BGRA_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }

        /// <summary>
        /// First of the BGR_16U source group: the scratch buffer is now read as BGR_16U. The
        /// destination is single-channel Gray_8U, so the Convert overload produces one gray value
        /// from each three-channel pixel.
        /// </summary>
        private unsafe static void Convert_BGR_16U_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // GetStride is asked of the source's own PixelFormat, so the scratch size reflects
            // 16-bit source channels. The buffer must hold at least srcRect.Width BGR_16U elements
            // for srcSpan to cover real data.
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            // This view assumes the bytes CopyLinePixelsTo writes are laid out as BGR_16U. The
            // method therefore fits only sources whose PixelFormat has that layout; any other
            // layout would be misread.
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into signed Gray_8S. How values outside the signed 8-bit range are mapped is up
        /// to Convert.
        /// </summary>
        private unsafe static void Convert_BGR_16U_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_8S>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into Gray_16U: the channel width stays the same and only the channel count
        /// drops.
        /// </summary>
        private unsafe static void Convert_BGR_16U_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into signed Gray_16S, with range handling left to the Convert overload.
        /// </summary>
        private unsafe static void Convert_BGR_16U_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_16S>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into Gray_32S, whose single channel is wider than any source channel.
        /// </summary>
        private unsafe static void Convert_BGR_16U_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                // The long cast covers only Stride * row. target.X * leftDstByteOffset is still
                // int arithmetic before it is added; with 4-byte pixels, target.X 1000 adds 4000
                // bytes.
                var dstSpan = new Span<Gray_32S>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into floating-point Gray_32F. The numeric scale of the float result is set by
        /// Convert.
        /// </summary>
        private unsafe static void Convert_BGR_16U_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_32F>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into RGB_8U: the destination has narrower channels named in the opposite order,
        /// and both changes happen in Convert.
        /// </summary>
        private unsafe static void Convert_BGR_16U_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<RGB_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into RGB_16U: equal channel widths, with channels named in a different order.
        /// </summary>
        private unsafe static void Convert_BGR_16U_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<RGB_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into BGR_8U: the same named channel order, with each channel narrowed by the
        /// Convert overload.
        /// </summary>
        private unsafe static void Convert_BGR_16U_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // CopyLinePixelsTo receives only the buffer address, not its size. The buffer's
                // capacity is the tmpStride bytes allocated at the top of the method.
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<BGR_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into ARGB_8U: an extra channel and narrower channels, both produced by Convert.
        /// </summary>
        private unsafe static void Convert_BGR_16U_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<ARGB_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into ARGB_16U: channel width is kept, and Convert supplies the added channel.
        /// </summary>
        private unsafe static void Convert_BGR_16U_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<ARGB_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into BGRA_8U: narrower channels plus a fourth channel filled by Convert.
        /// </summary>
        private unsafe static void Convert_BGR_16U_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<BGRA_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// BGR_16U into BGRA_16U, last of the BGR_16U source group.
        /// </summary>
        private unsafe static void Convert_BGR_16U_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<BGR_16U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<BGRA_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }

        /// <summary>
        /// First of the ARGB_8U source group, which in this file targets only grayscale structs.
        /// Each ARGB_8U pixel yields one Gray_8U value through Convert, and whatever use it makes
        /// of the alpha channel happens there.
        /// </summary>
        private unsafe static void Convert_ARGB_8U_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            // The scratch buffer is read as ARGB_8U, so the source's PixelFormat must match that
            // struct's layout and size.
            var srcSpan = new Span<ARGB_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_8U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// ARGB_8U into signed Gray_8S, with the signed mapping decided by Convert.
        /// </summary>
        private unsafe static void Convert_ARGB_8U_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<ARGB_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_8S>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// ARGB_8U into Gray_16U, a single output channel wider than the source channels.
        /// </summary>
        private unsafe static void Convert_ARGB_8U_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<ARGB_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_16U>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// ARGB_8U into signed Gray_16S.
        /// </summary>
        private unsafe static void Convert_ARGB_8U_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<ARGB_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_16S>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// ARGB_8U into Gray_32S.
        /// </summary>
        private unsafe static void Convert_ARGB_8U_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<ARGB_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_32S>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// ARGB_8U into Gray_32F. As in every method here, nothing is returned; the only effect is
        /// the bytes written into target rows target.Y through target.Y + srcRect.Height - 1.
        /// </summary>
        private unsafe static void Convert_ARGB_8U_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            var tmpBuf = stackalloc byte[tmpStride];
            var tmp_line = new CopyDst(tmpBuf, tmpStride);

            int leftDstByteOffset = dstFormat.BytesPerPixel;
            var srcSpan = new Span<ARGB_8U>(((IntPtr)tmp_line.Scan0).ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                BitmapSourceExt.CopyLinePixelsTo(source, tmp_line.Scan0, srcRect.Y + y, srcRect.X);
                var dstSpan = new Span<Gray_32F>((byte*)((IntPtr)target.Scan0).ToPointer() + (long)target.Stride * (target.Y + y) + target.X * leftDstByteOffset, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Each pixel is converted on its own, so the order of x does not change the
                    // result. Rows share only the scratch buffer, which each iteration refills
                    // before reading.
                    Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
                }
            }
        }
    }
}
