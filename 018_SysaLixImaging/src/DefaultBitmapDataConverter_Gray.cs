/*
 * Converts a rectangle of a grayscale bitmap into a destination buffer of another pixel format,
 * with one method for each pair of source and destination formats, grouped by source format
 * (Gray_8U, Gray_8S, Gray_16U). Every method runs the same row pipeline. It allocates one stack
 * scratch row sized to a full source stride and asks the source to copy one row of the rectangle
 * into it. It then views that scratch row as a span of source pixels and the destination row as a
 * span of destination pixels, and passes each pixel pair to
 * DefaultPixelConverter.Instance.Convert. The compiler picks the Convert overload from the two
 * span element types, so the methods differ only in those types. srcRect chooses what is read and
 * target.X/target.Y choose where it is written, so the two rectangles can sit at different
 * positions but always share width and height.
 */
using System;

namespace SysaLix.Imaging
{
    using Converters ;
    using System.Numerics;
    using System.Runtime.CompilerServices;

    partial class DefaultBitmapDataConverter
    {
        #region [.Gray_8U.]

        /// <summary>
        /// Reads srcRect one row at a time from source and writes the converted pixels into target,
        /// starting at (target.X, target.Y). Nothing is returned; the target memory is changed in
        /// place.
        /// </summary>
        static unsafe void Convert_Gray_8U_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            // The scratch row is sized from the whole source width, not from srcRect.Width. The
            // buffer therefore covers a full source row as the pixel format measures it, not just
            // the rectangle's slice of that row.
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            // The buffer is allocated once, before the row loop. A stackalloc inside the loop
            // would claim new stack space on every row until the method returns. The memory is
            // released when the method exits.
            var pLine = stackalloc byte[srcStride];

            // Wraps the scratch pointer together with its stride; the code below reads only its
            // Scan0.
            CopyDst line = new CopyDst(pLine, srcStride);

            // The destination pixel size comes from dstFormat, not from the Gray_16U struct. The
            // byte offset for target.X is computed from this value while the span steps by the
            // struct size, so the two must agree.
            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            // The span is built once over the scratch buffer and stays valid for every row,
            // because each CopyLinePixelsTo call overwrites the same memory. Its length is the
            // rectangle width, so an index at or beyond srcRect.Width throws.
            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            // If srcRect.Height is zero, nothing is read or written. If the width is zero, rows
            // are still fetched but the inner loop never runs.
            for (int y = 0; y < srcRect.Height; y++)
            {
                // Copies source row srcRect.Y + y, starting at column srcRect.X, into the scratch
                // buffer and replaces the previous row.
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                // The row address is Scan0 + Stride * (target.Y + y) + target.X * bytesPerPixel.
                // For example, Stride 1024, target.Y 2, y 3, target.X 10 and a 4-byte pixel give
                // 1024 * 5 + 40 = 5160 bytes. Rows are spaced by the target's own Stride,
                // independent of the source stride.
                var dstSpan = new Span<Gray_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    // Both arguments are refs into span memory, so the converter writes straight
                    // into the destination bitmap and no copy back is needed. The compiler picks
                    // the Gray_8U-to-Gray_16U overload from the span element types.
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    

                }
            }
            
        }
        /// <summary>
        /// Uses the same row pipeline as the Gray_16U variant; only the destination span type, and
        /// so the Convert overload, differs.
        /// </summary>
        static unsafe void Convert_Gray_8U_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            // Typing the scratch span as Gray_8U reinterprets the copied bytes in place, without a
            // second copy.
            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                // The destination row is located independently of the source row, so target.Y + y
                // can address a different band of the destination than the srcRect.Y + y row that
                // was read.
                var dstSpan = new Span<Gray_16S>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    // Resolves to the (Gray_8U, Gray_16S) overload; any clamping or sign handling
                    // happens there, not in this loop.
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                }
            }
            
        }
        /// <summary>
        /// Converts the rectangle to Gray_32S, with the same per-row fetch, address and convert
        /// steps.
        /// </summary>
        static unsafe void Convert_Gray_8U_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            // The start offset uses dstFormat.BytesPerPixel while span elements step by the
            // Gray_32S size, so both must describe the same pixel width for pixels to land in the
            // right columns.
            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<Gray_32S>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    // Pixel x of the scratch row always maps to pixel x of the destination row;
                    // the loop itself does no reordering or resampling.
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts to a floating-point gray destination. Any numeric mapping from the source bytes
        /// lives in the converter overload, because this loop does no scaling of its own.
        /// </summary>
        static unsafe void Convert_Gray_8U_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                // For example, with a 4-byte destination pixel, target.X 3, target.Y 0 and y 0,
                // the span starts 12 bytes past Scan0 and covers srcRect.Width pixels.
                var dstSpan = new Span<Gray_32F>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts each gray pixel into an RGB_8U pixel. The loop only pairs pixels by index, so
        /// source column srcRect.X + x always lands in destination column target.X + x.
        /// </summary>
        static unsafe void Convert_Gray_8U_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                // The destination span has srcRect.Width elements, so each destination row must
                // have at least that many pixels after target.X. The span covers that memory but
                // does not check it against the bitmap's real size.
                var dstSpan = new Span<RGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    

                }
            }
        }
        /// <summary>
        /// Converts to RGB_16U; the addressing is the same as the 8-bit RGB variant, only the
        /// element type changes.
        /// </summary>
        static unsafe void Convert_Gray_8U_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<RGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                   
                    // The call binds to the (Gray_8U, RGB_16U) overload, so any widening to 16-bit
                    // channels is decided there.
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// Channel order belongs to the BGR_8U struct and its Convert overload; the row addressing
        /// is identical to the RGB variants.
        /// </summary>
        static unsafe void Convert_Gray_8U_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                // BytesPerPixel for the BGR layout must match the BGR_8U struct, or the target.X
                // offset and the span's element stride will disagree.
                var dstSpan = new Span<BGR_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts to BGR_16U, the 16-bit counterpart of the BGR_8U method above.
        /// </summary>
        static unsafe void Convert_Gray_8U_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<BGR_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts to ARGB_8U. Any alpha value in the output is set by the converter overload,
        /// because the loop supplies nothing besides the gray pixel.
        /// </summary>
        static unsafe void Convert_Gray_8U_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                // As in every method here, the destination row is recomputed on each pass from
                // target.Stride, so padded destination rows are skipped correctly.
                var dstSpan = new Span<ARGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts to ARGB_16U with the same pipeline; channel width and alpha come from the
        /// matching converter overload.
        /// </summary>
        static unsafe void Convert_Gray_8U_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<ARGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts to BGRA_8U. The struct's field layout alone decides where each channel lands in
        /// the destination bytes.
        /// </summary>
        static unsafe void Convert_Gray_8U_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<BGRA_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts to BGRA_16U and closes the Gray_8U group; the row pipeline is unchanged.
        /// </summary>
        static unsafe void Convert_Gray_8U_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<BGRA_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    // Each call writes exactly one destination pixel, so after a row srcRect.Width
                    // BGRA_16U pixels have been written from target.X onward.
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        #endregion

        #region [.Gray_8S.]

        /// <summary>
        /// Starts the Gray_8S group, whose conversions read Gray_8S rows. This first method
        /// converts to Gray_8U, and any handling of values outside the destination's range is
        /// decided by the converter overload.
        /// </summary>
        static unsafe void Convert_Gray_8S_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            // Typing the scratch span as Gray_8S routes every call below to the Gray_8S overloads;
            // the buffer bytes are reinterpreted, not copied.
            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<Gray_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to Gray_16U; only the element types differ from the Gray_8U-source
        /// methods.
        /// </summary>
        static unsafe void Convert_Gray_8S_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<Gray_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to Gray_16S through the matching overload, with the same addressing.
        /// </summary>
        static unsafe void Convert_Gray_8S_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<Gray_16S>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to Gray_32S; as in the other methods, the scratch row is filled from
        /// source before any pixel of that row is converted.
        /// </summary>
        static unsafe void Convert_Gray_8S_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<Gray_32S>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                   
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to Gray_32F; any mapping from the signed source values to floats is
        /// done per pixel by the converter.
        /// </summary>
        static unsafe void Convert_Gray_8S_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<Gray_32F>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to RGB_8U, writing srcRect.Width RGB_8U pixels per destination row.
        /// </summary>
        static unsafe void Convert_Gray_8S_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<RGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to RGB_16U; the scratch buffer is reused for each of the srcRect.Height
        /// rows.
        /// </summary>
        static unsafe void Convert_Gray_8S_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<RGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to BGR_8U; channel placement comes from the BGR_8U struct.
        /// </summary>
        static unsafe void Convert_Gray_8S_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<BGR_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to BGR_16U with the same per-row steps.
        /// </summary>
        static unsafe void Convert_Gray_8S_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<BGR_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to ARGB_8U; any alpha written comes from the converter overload only.
        /// </summary>
        static unsafe void Convert_Gray_8S_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<ARGB_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to ARGB_16U; the destination offset again relies on
        /// dstFormat.BytesPerPixel matching ARGB_16U.
        /// </summary>
        static unsafe void Convert_Gray_8S_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<ARGB_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                   
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to BGRA_8U using the same fetch, address and convert loop.
        /// </summary>
        static unsafe void Convert_Gray_8S_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<BGRA_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_8S to BGRA_16U and closes the Gray_8S group.
        /// </summary>
        static unsafe void Convert_Gray_8S_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_8S>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<BGRA_16U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        #endregion

        #region [.Gray_16U.]
        /// <summary>
        /// Starts the Gray_16U group. Here the scratch span reads srcRect.Width Gray_16U pixels
        /// from a buffer sized by the full source stride, and they are narrowed to Gray_8U by the
        /// converter overload.
        /// </summary>
        static unsafe void Convert_Gray_16U_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            // The span length counts Gray_16U elements, not bytes, so it covers srcRect.Width
            // times the Gray_16U size in bytes of the scratch row.
            var srcSpan = new Span<Gray_16U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                var dstSpan = new Span<Gray_8U>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        /// <summary>
        /// Converts Gray_16U to Gray_8S. The row loop is unchanged; any clamping or mapping into
        /// the signed range is decided inside the matching Convert overload.
        /// </summary>
        static unsafe void Convert_Gray_16U_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
        {
            var srcStride = source.PixelFormat.GetStride(source.Width, true);

            var pLine = stackalloc byte[srcStride];

            CopyDst line = new CopyDst(pLine, srcStride);

            int t_BytesPerPixel = dstFormat.BytesPerPixel;

            var srcSpan = new Span<Gray_16U>(line.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(line.Scan0, srcRect.Y + y, srcRect.X);

                // As in the other methods, the destination span starts target.X pixels into row
                // target.Y + y of the target, not at the source's column.
                var dstSpan = new Span<Gray_8S>(((byte*)target.Scan0.ToPointer() + target.Stride * (target.Y + y)) + target.X * t_BytesPerPixel, srcRect.Width);

                for (int x = 0; x < srcRect.Width; x++)
                {
                    
                    DefaultPixelConverter.Instance.Convert(ref srcSpan[x],ref dstSpan[x]);
                    
                }
            }
        }
        #endregion
    }
}
