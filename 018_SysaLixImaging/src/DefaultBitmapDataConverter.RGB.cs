/*
 * Converts a rectangle of pixels from a source bitmap into a destination buffer, one row at a
 * time, for source types RGB_8U, RGB_16U and BGR_8U into various other pixel types. Each method
 * copies one source row into a stack buffer and reads it as a typed span. It then points a second
 * typed span at the matching row of the destination memory and passes each pixel pair to
 * DefaultPixelConverter.Instance.Convert, whose overload is picked from the two pixel types. The
 * methods differ only in those element types and share no state beyond that converter instance.
 * Within each row the copy must come before the per-pixel loop, because the loop reads the buffer
 * the copy fills.
 */
using System;
using SysaLix.Imaging.Converters;

namespace SysaLix.Imaging
{
    public partial class DefaultBitmapDataConverter : IBitmapDataConverter
    {
        // RGB_8U to any pixel formats
        private unsafe static void Convert_RGB_8U_Gray_32S(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            // rowBytes is the stride of a whole source row at source.Width, not at srcRect.Width,
            // so the buffer is sized for a full row even when the rectangle is narrow.
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            // The buffer is allocated once per call and reused for every row, and it is released
            // when the method returns. Stack use grows with source width and does not depend on
            // srcRect.Height.
            var srcRow = stackalloc byte[rowBytes];
            // The buffer is wrapped so that its Scan0 can be passed to CopyLinePixelsTo. Only
            // Scan0 is read from srcLine below.
            var srcLine = new CopyDst(srcRow, rowBytes);
            // Despite its name, this is the destination's bytes per pixel. It turns the column
            // target.X into a byte offset: for example, target.X = 5 at 4 bytes per pixel gives 20
            // bytes.
            var dstStride = dstFormat.BytesPerPixel;
            // The span is built once, outside the row loop, because the buffer address never
            // changes; each copied row overwrites the same memory, so srcPixels always shows the
            // current row. Element 0 is the source pixel at column srcRect.X. A span built from a
            // pointer is not checked against rowBytes, so srcRect.Width RGB_8U elements must fit
            // inside the buffer.
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            // When Height is 0 nothing runs and target is left untouched. Source row srcRect.Y + y
            // is paired with destination row target.Y + y, from top to bottom.
            for (int y = 0; y < srcRect.Height; y++)
            {
                // This must run before the inner loop. Without it the loop would convert whatever
                // the buffer held from the previous row.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                // The row offset casts Stride to long, so Stride times the row index is computed
                // in 64 bits and cannot overflow int on tall images. Example: Stride 4000,
                // target.Y 10, y 2, target.X 5 and 4 bytes per pixel give 4000*12 + 5*4 = 48020
                // bytes past Scan0. The byte size of Gray_32S must equal dstFormat.BytesPerPixel,
                // because the column offset uses one and span indexing uses the other.
                var dstPixels = new Span<Gray_32S>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                // When srcRect.Width is 0 both spans are empty and no pixel is converted, but each
                // row is still copied.
                for (int x = 0; x < srcRect.Width; x++)
                {
                    // The Convert overload is chosen at compile time from the ref types RGB_8U and
                    // Gray_32S, and all value arithmetic happens there. This method only does
                    // addressing, and the result is written directly into target's memory.
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Runs the same row pipeline as Convert_RGB_8U_Gray_32S. Only the destination element
        /// type, Gray_32F, changes, and with it the span type and the Convert overload.
        /// </summary>
        private unsafe static void Convert_RGB_8U_Gray_32F(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            // The span covers srcRect.Width elements, so any buffer bytes past the rectangle's
            // right edge are never read.
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                // A new destination span is built on each row because its base moves by
                // target.Stride per row. The source span keeps one fixed address.
                var dstPixels = new Span<Gray_32F>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_8U rows into RGB_16U. The per-pixel byte size comes from dstFormat, so the
        /// column offset follows whatever size RGB_16U has.
        /// </summary>
        private unsafe static void Convert_RGB_8U_RGB_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            // The source stride depends only on the source's format and width, so this value is
            // the same whichever destination type a method writes.
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<RGB_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                // The destination columns start at target.X, independent of srcRect.X, so the
                // copied region can land at a different position than it had in the source.
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_8U rows into BGR_8U. Any channel reordering happens inside the Convert
        /// overload for this pair, not in the loop.
        /// </summary>
        private unsafe static void Convert_RGB_8U_BGR_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // Only the band from srcRect.Y to srcRect.Y + Height - 1 is read, starting at the
                // rectangle's top edge.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<BGR_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_8U rows into BGR_16U with the same copy-then-convert steps per row.
        /// </summary>
        private unsafe static void Convert_RGB_8U_BGR_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            // This is read once per call, since the destination format does not change during the
            // conversion.
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                // The column term target.X * dstStride is computed in int, while the row term is
                // widened to long before the two are added.
                var dstPixels = new Span<BGR_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_8U rows into ARGB_8U. Any destination channel with no counterpart in RGB_8U
        /// is filled by the Convert overload; nothing here sets it.
        /// </summary>
        private unsafe static void Convert_RGB_8U_ARGB_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // CopyLinePixelsTo receives only the buffer pointer, the row and the starting
                // column. How many bytes it writes is decided by the source, and those bytes must
                // fit in rowBytes.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<ARGB_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_8U rows into ARGB_16U using the row pipeline shared by every method here.
        /// </summary>
        private unsafe static void Convert_RGB_8U_ARGB_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // Example: for srcRect with X = 3, Y = 7 and Height = 2, rows 7 and 8 are copied,
                // each starting at column 3.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<ARGB_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                // Both spans are indexed by the same x, so the source pixel at column srcRect.X +
                // x is written to column target.X + x.
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_8U rows into BGRA_8U.
        /// </summary>
        private unsafe static void Convert_RGB_8U_BGRA_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // If this copy throws, the method exits with the earlier rows already converted
                // into target and the later rows untouched.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<BGRA_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Nothing is returned; the converted pixel is stored in target's memory in
                    // place.
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_8U rows into BGRA_16U, the last RGB_8U source variant in this group.
        /// </summary>
        private unsafe static void Convert_RGB_8U_BGRA_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // Rows are copied one at a time, so the stack holds a single row however tall
                // srcRect is.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<BGRA_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }

        // RGB_16U to any pixel formats
        private unsafe static void Convert_RGB_16U_Gray_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            // This is the first method whose source span is typed RGB_16U, here converting into
            // Gray_8U. rowBytes comes from the source's own pixel format, so the buffer fits a
            // full row of that format.
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            // The span's element type must match the source's real pixel layout; nothing here
            // checks source.PixelFormat against RGB_16U.
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<Gray_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    // Reducing each source pixel to a single Gray_8U value happens inside this
                    // overload; the loop shape is unchanged from the RGB_8U methods.
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into Gray_8S. How values are mapped into the Gray_8S range is
        /// decided by the Convert overload.
        /// </summary>
        private unsafe static void Convert_RGB_16U_Gray_8S(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                // The destination row start is recomputed from Scan0 on each row, so a
                // target.Stride that is padded beyond Width times pixel size is handled.
                var dstPixels = new Span<Gray_8S>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into Gray_16U, following the same per-row steps.
        /// </summary>
        private unsafe static void Convert_RGB_16U_Gray_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // The row index passed to the source is absolute (srcRect.Y + y), not relative to
                // the rectangle.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<Gray_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into Gray_16S.
        /// </summary>
        private unsafe static void Convert_RGB_16U_Gray_16S(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                // target.X and target.Y place the rectangle's top-left corner in the destination,
                // so target must have room for srcRect.Width columns and srcRect.Height rows from
                // that corner.
                var dstPixels = new Span<Gray_16S>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into Gray_32S.
        /// </summary>
        private unsafe static void Convert_RGB_16U_Gray_32S(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            // The stack buffer is sized from source.Width even though only srcRect.Width pixels of
            // each row are used.
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<Gray_32S>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into Gray_32F.
        /// </summary>
        private unsafe static void Convert_RGB_16U_Gray_32F(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<Gray_32F>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                // Pixels within a row are converted left to right, one Convert call per pixel.
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into RGB_8U. Each channel is rescaled inside the Convert overload
        /// for this pair.
        /// </summary>
        private unsafe static void Convert_RGB_16U_RGB_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                // The size of RGB_8U must equal dstFormat.BytesPerPixel, or the column offset and
                // the span's element stride would disagree.
                var dstPixels = new Span<RGB_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into BGR_8U, with any channel order change left to the Convert
        /// overload.
        /// </summary>
        private unsafe static void Convert_RGB_16U_BGR_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<BGR_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into BGR_16U.
        /// </summary>
        private unsafe static void Convert_RGB_16U_BGR_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // The buffer is overwritten on each row, so no pixels from an earlier row remain
                // visible through srcPixels.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<BGR_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into ARGB_8U. Any destination channel with no counterpart in
        /// RGB_16U is set by the Convert overload.
        /// </summary>
        private unsafe static void Convert_RGB_16U_ARGB_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<ARGB_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into ARGB_16U.
        /// </summary>
        private unsafe static void Convert_RGB_16U_ARGB_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                // With the long cast, Stride times a row near the bottom of a large image is
                // computed without int overflow before it is added to the pointer.
                var dstPixels = new Span<ARGB_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into BGRA_8U.
        /// </summary>
        private unsafe static void Convert_RGB_16U_BGRA_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // Source and destination rows advance together, so source row srcRect.Y + y always
                // ends up in destination row target.Y + y.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<BGRA_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts RGB_16U rows into BGRA_16U, the last RGB_16U source variant in this group.
        /// </summary>
        private unsafe static void Convert_RGB_16U_BGRA_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<RGB_16U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<BGRA_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    // The singleton converter is reached through Instance on every call; this
                    // method keeps no converter state of its own.
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }

        // BGR_8U to any pixel formats
        private unsafe static void Convert_BGR_8U_Gray_8U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            // Here the source span is typed BGR_8U, converting into Gray_8U, and the row pipeline
            // is unchanged. rowBytes follows the source format's stride for its full width.
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            // Reading the buffer as BGR_8U assumes the source really has that layout, and nothing
            // in this method checks it.
            var srcPixels = new Span<BGR_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<Gray_8U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    // How each BGR_8U pixel is reduced to one Gray_8U value is decided by the
                    // Convert overload for this pair.
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts BGR_8U rows into Gray_8S.
        /// </summary>
        private unsafe static void Convert_BGR_8U_Gray_8S(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<BGR_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // The copy starts at srcRect.X, so buffer element 0 is the rectangle's left edge
                // and not column 0 of the source.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<Gray_8S>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts BGR_8U rows into Gray_16U.
        /// </summary>
        private unsafe static void Convert_BGR_8U_Gray_16U(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<BGR_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                // The destination byte offset is Stride * (target.Y + y) + target.X *
                // BytesPerPixel, measured from target.Scan0.
                var dstPixels = new Span<Gray_16U>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts BGR_8U rows into Gray_16S.
        /// </summary>
        private unsafe static void Convert_BGR_8U_Gray_16S(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<BGR_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                // An empty rectangle height means no copies and no writes at all.
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<Gray_16S>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
        /// <summary>
        /// Converts BGR_8U rows into Gray_32S, the last method in this group.
        /// </summary>
        private unsafe static void Convert_BGR_8U_Gray_32S(
            IBitmapSource source,
            Rect srcRect,
            CopyDst target,
            PixelFormatInfo dstFormat)
        {
            // A row of the full source width is allocated on the stack, so very wide sources use
            // proportionally more stack for the whole call.
            var rowBytes = source.PixelFormat.GetStride(source.Width, true);
            var srcRow = stackalloc byte[rowBytes];
            var srcLine = new CopyDst(srcRow, rowBytes);
            var dstStride = dstFormat.BytesPerPixel;
            var srcPixels = new Span<BGR_8U>(srcLine.Scan0.ToPointer(), srcRect.Width);

            for (int y = 0; y < srcRect.Height; y++)
            {
                source.CopyLinePixelsTo(srcLine.Scan0, srcRect.Y + y, srcRect.X);
                var dstPixels = new Span<Gray_32S>(
                    ((byte*)target.Scan0.ToPointer() + (long)target.Stride * (target.Y + y) +
                        target.X * dstStride),
                    srcRect.Width);
                    
                for (int x = 0; x < srcRect.Width; x++)
                {
                    // The value written for each pixel comes entirely from the BGR_8U to Gray_32S
                    // Convert overload; this loop only pairs up the positions.
                    DefaultPixelConverter.Instance.Convert(
                        ref srcPixels[x], ref dstPixels[x]);
                }
            }
        }
    }
}
