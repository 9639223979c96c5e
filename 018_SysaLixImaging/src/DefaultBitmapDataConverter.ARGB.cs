/*
 * Converts a rectangle of pixels from an image source into a caller-supplied destination buffer,
 * one row at a time, for specific pairs of source and destination pixel layouts. Every method here
 * follows the same path. It copies one source row into a stack scratch buffer, views that buffer
 * as the source pixel struct, and views the matching destination row as the destination struct. It
 * then hands each pixel pair to the shared DefaultPixelConverter.Instance. The method name fixes
 * which Convert overload the compiler binds. No state survives between calls.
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
        /// Reads source rows as ARGB_8U and writes RGB_8U into the target. The caller must pass a
        /// source whose pixel layout really is ARGB_8U, because the scratch buffer is reinterpreted
        /// as that struct with no check. Source row srcRect.Y + y lands on target row target.Y + y,
        /// and columns are offset by target.X. With srcRect = (X 5, Y 10, W 3, H 2) and target.Y =
        /// 0, source rows 10 and 11 fill target rows 0 and 1.
        /// </summary>
        private static unsafe void Convert_ARGB_8U_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // Sizes the scratch row for the full source width rather than srcRect.Width, so any
            // column range inside the source fits. The reinterpreting span below relies on this
            // byte count covering srcRect.Width source structs.
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            // The buffer lives on the stack and is reused for every row, so no heap allocation
            // happens per row. It is released when the method returns, and its size grows with
            // source.Width. If GetStride returned 0, the buffer[0] access below would throw
            // IndexOutOfRangeException.
            Span<byte> buffer = stackalloc byte[tmpStride];
            // Taking a raw pointer to stack memory is sound here only because stackalloc memory
            // does not move. The pointer must not escape this method.
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            // The destination byte width per pixel is used only to find the first destination
            // pixel of each row via target.X. Element stepping inside the row uses the struct size
            // of the destination span type instead.
            int pbpp = dstFormat.BytesPerPixel;

            // This view is built once before the loop because each CopyLinePixelsTo call refills
            // the same memory. Element x of tmpLine is therefore always the pixel at source column
            // srcRect.X + x of the current row.
            Span<ARGB_8U> tmpLine = new Span<ARGB_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            // Rows run top to bottom. A zero srcRect.Height writes nothing to the target.
            for (int y = 0; y < srcRect.Height; y++)
            {
                // The source writes the row srcRect.Y + y, starting at column srcRect.X, into the
                // scratch buffer, so tmpLine[0] corresponds to srcRect.X.
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // The destination row start is Scan0 + Stride * (target.Y + y) + target.X * pbpp.
                // The long cast keeps the stride product in 64 bits, so tall images cannot
                // overflow int. Example: Stride 300, target.Y 2, y 1, target.X 4, pbpp 3 gives 300
                // * 3 + 12 = 912 bytes past Scan0.
                Span<RGB_8U> dstLine = new Span<RGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                // Exactly srcRect.Width pixels are converted per row. The destination must have
                // that many pixels available after target.X on every row, because the span is
                // created from a raw pointer without bounds knowledge of the real buffer.
                for (int x = 0; x < srcRect.Width; x++)
                {
                    // The overload is selected at compile time from the two ref argument types,
                    // here ARGB_8U to RGB_8U. The converter writes straight into destination
                    // memory through the ref.
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_8U source rows are widened into RGB_16U destination pixels. The alpha channel has
        /// no slot in RGB_16U, so what happens to it is up to the bound Convert overload. Row and
        /// column placement match the other methods: target.Y + y and target.X * pbpp.
        /// </summary>
        private static unsafe void Convert_ARGB_8U_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_8U> tmpLine = new Span<ARGB_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // Here pbpp must equal the byte size of RGB_16U for target.X to land on a pixel
                // boundary. For example, with pbpp 6, target.X 10 starts the row 60 bytes in.
                Span<RGB_16U> dstLine = new Span<RGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// Same row loop as the RGB variants, but the destination view is BGR_8U. The channel
        /// reordering is done entirely by the matching Convert overload, not by any byte shuffling
        /// in this method.
        /// </summary>
        private static unsafe void Convert_ARGB_8U_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_8U> tmpLine = new Span<ARGB_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGR_8U> dstLine = new Span<BGR_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// Converts ARGB_8U rows to BGR_16U. The source buffer is still sized from the source
        /// format, while the destination row is addressed using the destination's BytesPerPixel.
        /// The two sides can therefore have different element widths without affecting each other.
        /// </summary>
        private static unsafe void Convert_ARGB_8U_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_8U> tmpLine = new Span<ARGB_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGR_16U> dstLine = new Span<BGR_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// Keeps all four channels while moving from ARGB_8U to ARGB_16U storage. Only the element
        /// width of the destination differs from the source. Each destination row holds
        /// srcRect.Width ARGB_16U structs starting at target.X.
        /// </summary>
        private static unsafe void Convert_ARGB_8U_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_8U> tmpLine = new Span<ARGB_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // Creating this span does not copy; writes through dstLine[x] go directly into the
                // caller's target memory for row target.Y + y.
                Span<ARGB_16U> dstLine = new Span<ARGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// Turns ARGB_8U into BGRA_8U, which carries the same four channels in a different order.
        /// The reordering lives in DefaultPixelConverter; this method only pairs source element x
        /// with destination element x.
        /// </summary>
        private static unsafe void Convert_ARGB_8U_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_8U> tmpLine = new Span<ARGB_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGRA_8U> dstLine = new Span<BGRA_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_8U to BGRA_16U combines a channel reorder with a wider destination element. Both
        /// are handled by the chosen Convert overload, while this method keeps the usual
        /// one-row-at-a-time scratch copy.
        /// </summary>
        private static unsafe void Convert_ARGB_8U_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_8U> tmpLine = new Span<ARGB_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGRA_16U> dstLine = new Span<BGRA_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// First of the ARGB_16U readers: the scratch view is typed ARGB_16U, so the source must
        /// supply that layout. Each 16-bit ARGB pixel becomes one Gray_8U value through the bound
        /// Convert overload.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            // Because the scratch span holds srcRect.Width ARGB_16U elements, tmpStride must be at
            // least srcRect.Width times that struct's size. GetStride on the full source width is
            // what provides the room.
            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_8U> dstLine = new Span<Gray_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_16U to the signed Gray_8S type. The mapping into the signed range is defined by the
        /// Convert overload for this pair, not here.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_8S> dstLine = new Span<Gray_8S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_16U to Gray_16U. The destination element keeps the source's 16-bit width but has a
        /// single channel, so pbpp for the target differs from the source's per-pixel size.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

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
        /// ARGB_16U to signed 16-bit gray. This follows the same structure as the unsigned variant,
        /// differing only in the destination span type that steers overload selection.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_16S> dstLine = new Span<Gray_16S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// Writes Gray_32S values from ARGB_16U rows. Each destination row still begins at target.X
        /// * pbpp, so the target's BytesPerPixel must match the Gray_32S struct size.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_32S> dstLine = new Span<Gray_32S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// Produces floating-point gray from ARGB_16U. The numeric scale of the Gray_32F output
        /// comes from the Convert overload for this pair.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_32F> dstLine = new Span<Gray_32F>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// Narrows ARGB_16U to RGB_8U. Both channel width and channel count shrink, and the row
        /// addressing is unchanged from the other methods.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<RGB_8U> dstLine = new Span<RGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_16U to RGB_16U keeps the 16-bit channel width but drops to three channels per
        /// destination pixel.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<RGB_16U> dstLine = new Span<RGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_16U to BGR_8U: reorders the color channels, narrows them to 8 bits, and has no
        /// alpha slot in the output.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGR_8U> dstLine = new Span<BGR_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_16U to BGR_16U. Channel reordering happens in the Convert overload, while stride
        /// and offset handling stay identical to the other conversions here.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGR_16U> dstLine = new Span<BGR_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_16U back to ARGB_8U, the reverse pairing of Convert_ARGB_8U_ARGB_16U. This one
        /// reads the wider struct and writes the narrower one.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                // The destination view is ARGB_8U even though the scratch view is ARGB_16U. The
                // two spans differ in element size, so index x refers to different byte offsets on
                // each side.
                Span<ARGB_8U> dstLine = new Span<ARGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_16U to BGRA_8U combines a channel reorder with an 8-bit narrowing. All four
        /// channels have a destination slot.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGRA_8U> dstLine = new Span<BGRA_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// ARGB_16U to BGRA_16U: same channel width, reordered channels.
        /// </summary>
        private static unsafe void Convert_ARGB_16U_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<ARGB_16U> tmpLine = new Span<ARGB_16U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<BGRA_16U> dstLine = new Span<BGRA_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// First of the BGRA_8U readers. The scratch buffer is reinterpreted as BGRA_8U, so the
        /// source's pixel layout must be BGRA_8U, and each pixel becomes one Gray_8U.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            // The scratch view type now changes to BGRA_8U. That type, together with the
            // destination type, decides which Convert overload is bound.
            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_8U> dstLine = new Span<Gray_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U to signed 8-bit gray. The signed mapping is defined by the overload for this
        /// pair.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_8S> dstLine = new Span<Gray_8S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U to Gray_16U. The destination is twice as wide per channel as the source, and the
        /// offset into each destination row uses the target's BytesPerPixel.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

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
        /// BGRA_8U to Gray_16S follows the same per-row copy then per-pixel convert sequence. Only
        /// the destination struct differs.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_16S> dstLine = new Span<Gray_16S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U to Gray_32S. A zero srcRect.Width still calls CopyLinePixelsTo for every row but
        /// converts no pixels.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_32S> dstLine = new Span<Gray_32S>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U to Gray_32F, floating-point output, with each row written starting at target.X *
        /// pbpp bytes into target row target.Y + y.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<Gray_32F> dstLine = new Span<Gray_32F>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }

        /// <summary>
        /// BGRA_8U to RGB_8U reverses the color channel order and drops alpha. As in every method
        /// here, the scratch row is refilled before the destination span for that row is built.
        /// </summary>
        private static unsafe void Convert_BGRA_8U_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            int tmpStride = source.PixelFormat.GetStride(source.Width, true);
            Span<byte> buffer = stackalloc byte[tmpStride];
            CopyDst tmp = new(Unsafe.AsPointer(ref buffer[0]), tmpStride);
            int pbpp = dstFormat.BytesPerPixel;

            Span<BGRA_8U> tmpLine = new Span<BGRA_8U>(tmp.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // This call must complete before the inner loop runs, because tmpLine is a view
                // over the same buffer and would otherwise still hold the previous row.
                source.CopyLinePixelsTo(tmp.Scan0, srcRect.Y + y, srcRect.X);

                Span<RGB_8U> dstLine = new Span<RGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (long)(target.Y + y)) + target.X * pbpp, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(ref tmpLine[x], ref dstLine[x]);
                }
            }
        }
    }
}
