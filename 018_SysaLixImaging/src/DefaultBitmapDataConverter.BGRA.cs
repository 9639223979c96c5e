/*
 * Converts a rectangle of a BGRA_8U or BGRA_16U source into another pixel format, one row at a
 * time. Each method copies a source row, from column srcRect.X, into a stack buffer sized to the
 * source's aligned stride. It views that buffer as source pixels and has DefaultPixelConverter
 * write each converted pixel into target memory, starting at row target.Y and column target.X. The
 * methods differ only in the two pixel types, which select the Convert overload, and keep no state
 * between calls.
 */
using System;
using System.Runtime.CompilerServices;
using SysaLix.Imaging.Converters;

namespace SysaLix.Imaging
{
    public unsafe partial class DefaultBitmapDataConverter :
        IBitmapDataConverter
    {
        /// <summary>
        /// BGRA_8U into RGB_16U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // The scratch size comes from the whole source width, not srcRect.Width, so one full
            // aligned source row fits in it.
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            // Stack memory is not moved by the garbage collector, so the raw pointer from
            // Unsafe.AsPointer stays valid until the method returns.
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // Each pass overwrites the scratch buffer, so tmpLine, built once before the loop,
                // always shows the current source row.
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // The row start is Scan0 + Stride * (Y + y) + X * pbpp, with the row product in
                // long; Stride 1024, target.Y 2, y 3, target.X 5 and pbpp 6 give 5 * 1024 + 30 =
                // 5150 bytes past Scan0.
                Span<RGB_16U> dstLine = new Span<RGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U into BGR_8U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            // pbpp is used only to find each row's first target pixel; after that the span steps
            // by the size of BGR_8U.
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // The caller must supply target memory with srcRect.Height rows of at least
                // srcRect.Width BGR_8U pixels starting at (target.X, target.Y).
                Span<BGR_8U> dstLine = new Span<BGR_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // The Convert overload is chosen at compile time from the element types of
                    // tmpLine and dstLine, so changing either span type changes the conversion
                    // performed.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U into BGR_16U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            // With srcRect.Height 0 the body never runs and the target is untouched; with
            // srcRect.Width 0 rows are still copied but no pixel is converted.
            for (int y = 0; y < srcRect.Height; y++)
            {
                // Source rows are addressed as srcRect.Y + y and target rows as target.Y + y, so
                // the rectangle may sit at different places in the two images.
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGR_16U> dstLine = new Span<BGR_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                // Source pixel x of the rectangle lands in target pixel target.X + x of the same
                // pass.
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U into ARGB_8U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            // tmp.Scan0 passed to the row copy and tmpLine both start at buffer[0], so tmpLine[0]
            // is the pixel written for column srcRect.X.
            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // Only the row offset is computed in 64 bits; X * pbpp is an int product added to
                // the byte pointer.
                Span<ARGB_8U> dstLine = new Span<ARGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U into ARGB_16U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            // The buffer lasts until the method returns and is reused by every row, so a call
            // takes stack space for one row however many rows it converts.
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // Row numbers given to the source are absolute: with srcRect.Y 7, the pass with y
                // 2 copies source row 9.
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<ARGB_16U> dstLine = new Span<ARGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Both pixels are passed by reference, so the result is written straight into
                    // target memory without a temporary pixel.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U into BGRA_16U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // The stride is taken from the source's own format, so it measures BGRA_8U rows even
            // though the target pixels are 16-bit.
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // dstLine is rebuilt on each pass because target rows are Stride bytes apart and
                // may carry padding past srcRect.Width pixels.
                Span<BGRA_16U> dstLine = new Span<BGRA_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Both formats share the BGRA channel order; how each 8-bit value becomes 16
                    // bits is set by the selected Convert overload.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into Gray_8U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // From here the source pixels are BGRA_16U, so the scratch buffer is sized from that
            // format's stride and tmpLine is typed to match.
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // Source and target pixels differ in size, so the two spans advance by different
                // byte steps while sharing the index x.
                Span<Gray_8U> dstLine = new Span<Gray_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Turning four 16-bit channels into one gray value is left wholly to this
                    // Convert overload.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into Gray_8S, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            // With target.X 4 and pbpp 1, each row's first written byte is 4 bytes past the start
            // of that target row.
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // This copy has to finish before the inner loop reads tmpLine, since until then
                // the buffer still holds the previous row.
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_8S> dstLine = new Span<Gray_8S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // The value mapping from BGRA_16U to Gray_8S lies entirely in the selected
                    // Convert overload.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into Gray_16U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            // tmp only carries the scratch pointer and stride; its X and Y are 0 from the
            // two-argument constructor.
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            // Rows are handled strictly one after another because they share a single scratch
            // buffer.
            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_16U> dstLine = new Span<Gray_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into Gray_16S, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            // The buffer holds one aligned source row: if GetStride returns 800, each call takes
            // 800 stack bytes.
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_16S> dstLine = new Span<Gray_16S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Each target pixel is written once per call and never read back by this
                    // method.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into Gray_32S, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            // tmpLine is taken from tmp.Scan0 once; because buffer is stack memory, that address
            // stays fixed for every row.
            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // Stride 256, target.Y 0, y 4, target.X 2 and pbpp 4 put the row's first pixel at
                // 4 * 256 + 8 = 1032 bytes past Scan0.
                Span<Gray_32S> dstLine = new Span<Gray_32S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into Gray_32F, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            // pbpp is read once per call because dstFormat stays the same for every row.
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_32F> dstLine = new Span<Gray_32F>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Each float result comes from the BGRA_16U-to-Gray_32F Convert overload; this
                    // method applies no scaling of its own.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into RGB_8U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // srcRect reaches the source unchanged and is not clipped here, so it must already
                // lie inside the source image.
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<RGB_8U> dstLine = new Span<RGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // The reordering from BGRA to RGB happens inside Convert; this method never
                    // touches individual channels.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into RGB_16U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            // Only the first srcRect.Width pixels of the scratch buffer are viewed; any further
            // bytes from the row copy are ignored.
            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // With srcRect.Width 3, dstLine covers target pixels target.X to target.X + 2 of
                // row target.Y + y.
                Span<RGB_16U> dstLine = new Span<RGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into BGR_8U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // Every method here passes the same row and column arguments to the source, so a
                // rectangle selects the same pixels whatever the target format.
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGR_8U> dstLine = new Span<BGR_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // The pair BGRA_16U and BGR_8U decides both how alpha is handled and how each
                    // channel is narrowed, inside Convert.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into BGR_16U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            // The scratch view below uses the same address as the CopyDst, so only its pointer is
            // needed; its stride is not read again.
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGR_16U> dstLine = new Span<BGR_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                // Converting in column order keeps writes to the target row sequential.
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into ARGB_8U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            // tmpLine spans srcRect.Width BGRA_16U pixels, so srcRect.Width times that pixel size
            // must fit within tmpStride bytes.
            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // The target row pointer is recomputed from target.Stride on each pass, so padded
                // or unpadded targets are handled alike.
                Span<ARGB_8U> dstLine = new Span<ARGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into ARGB_16U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            // The outer loop's count is srcRect.Height, so target rows target.Y to target.Y +
            // srcRect.Height - 1 are written.
            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<ARGB_16U> dstLine = new Span<ARGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Only the channel order and any value mapping change here, both decided by
                    // the selected Convert overload.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_16U into BGRA_8U, one row at a time through a stack scratch line and DefaultPixelConverter.
        /// </summary>
        private static unsafe void Convert_BGRA_16U_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            // pbpp must match the real size of BGRA_8U in the target memory, or each row's first
            // pixel would be placed at the wrong byte offset.
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_16U> tmpLine = new Span<BGRA_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // Example: Stride 40, target.Y 1, y 0, target.X 2 and pbpp 4 start this row 48
                // bytes past Scan0.
                Span<BGRA_8U> dstLine = new Span<BGRA_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    // This narrows each 16-bit channel back to 8 bits through Convert; the scratch
                    // line is refilled before each row is converted.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }
    }
}
