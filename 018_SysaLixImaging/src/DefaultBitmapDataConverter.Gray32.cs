/*
 * Converts a rectangle of pixels from a source bitmap into a destination buffer of another pixel
 * format, one row at a time. Every method follows the same path. It stack-allocates a scratch row
 * sized to the source's full-width stride, then has the source copy row srcRect.Y + y, starting at
 * column srcRect.X, into that scratch row. It views the first srcRect.Width pixels of that row as
 * a typed span, computes the matching destination row address from the target's origin and stride,
 * and converts pixel by pixel through the shared DefaultPixelConverter.Instance. The sources
 * handled here are Gray_32S and Gray_32F (to gray and colour targets) and RGB_8U (to gray
 * targets).
 */
using System;
using System.Text;

namespace SysaLix.Imaging
{
  public partial class DefaultBitmapDataConverter : IBitmapDataConverter
  {
    /// <summary>
    /// Signed 32-bit gray to signed 16-bit gray. The caller must ensure target has room for
    /// srcRect.Width by srcRect.Height pixels starting at (target.X, target.Y), because spans built
    /// over raw pointers cannot detect writes past the target's memory. A zero height skips all
    /// work. A zero width still copies each source row but converts nothing.
    /// </summary>
    private unsafe static void Convert_Gray_32S_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      // The stride covers the whole source width, not just srcRect.Width, so the scratch row can
      // hold a complete source row even when srcRect is narrower.
      var len = source.PixelFormat.GetStride(source.Width, true);
      // stackalloc memory lasts until the method returns and is reused for every row, so a call
      // makes no heap allocation; its size grows with the source width, not with srcRect.
      var p = stackalloc byte[len];
      // Wrapping the scratch pointer in a CopyDst lets it be passed around as Scan0, the same way
      // the real target is.
      var buffer = new CopyDst(p, len);
      // Bytes per destination pixel, used only to turn target.X into a byte offset within each
      // destination row; dstFormat is read for nothing else.
      int dstBpp = dstFormat.BytesPerPixel;

      // Built once outside the row loop: the scratch buffer is reused, so this span sees each
      // freshly copied row without being rebuilt. Its element type must match the layout
      // CopyLinePixelsTo writes, or the pixels are misread.
      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        // Must run before this iteration's inner loop, because it overwrites the scratch row that
        // srcSpan views with source row srcRect.Y + y from column srcRect.X onward.
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 16 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X*dstBpp;
        // The long cast above keeps stride times row in 64 bits so tall images do not overflow
        // int. Example: stride 4000, target.Y 10, y 2, target.X 5 and 2 bytes per pixel give 4000
        // * 12 + 10 = 48010 bytes past Scan0. The span length ties the output width to
        // srcRect.Width.
        var dstSpan = new Span<Gray_16S>(scan0Dst, srcRect.Width);

        // The same x indexes both spans, so source pixel x lands in destination pixel x of the
        // same row, with no flipping or scaling.
        for (var x=0; x< srcRect.Width; ++x) {
          // The overload is chosen at compile time from the two ref element types, so changing
          // either span's type switches the conversion routine. The value mapping itself lives in
          // DefaultPixelConverter.
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to Gray_32F, same row-by-row scheme. The converter reads only the stack copy and
    /// writes only target memory, so a pixel already written cannot alter one still to be read.
    /// </summary>
    private unsafe static void Convert_Gray_32S_Gray_32F(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        // Only one source row is held at a time, so extra memory stays at one source stride
        // whatever srcRect.Height is.
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 32 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_32F>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to RGB_8U: one gray sample fills a multi-channel destination pixel, so destination
    /// rows advance by dstBpp per pixel, not by the source pixel size. With dstBpp 3 and target.X
    /// 7, the written part of each row starts 21 bytes in.
    /// </summary>
    private unsafe static void Convert_Gray_32S_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 24 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<RGB_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          // The RGB_8U element type selects the matching Convert overload; what each channel
          // receives is decided there.
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to RGB_16U. Writes reach target.X * dstBpp + srcRect.Width * dstBpp bytes into each
    /// row, so target.Stride must be at least (target.X + srcRect.Width) * dstBpp or consecutive
    /// rows overlap. With dstBpp 6, target.X 0 and width 100, that is 600 bytes.
    /// </summary>
    private unsafe static void Convert_Gray_32S_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 48 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<RGB_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to BGR_8U; only the destination span type differs from the RGB_8U variant, and that
    /// type alone selects the BGR_8U overload of Convert.
    /// </summary>
    private unsafe static void Convert_Gray_32S_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 24 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<BGR_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to BGR_16U. target.Y + y moves down one destination row per source row, so
    /// destination rows follow source rows in the same top-to-bottom order.
    /// </summary>
    private unsafe static void Convert_Gray_32S_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        // The source row index is srcRect.Y + y while the destination row is target.Y + y, so the
        // two rectangles may sit at different offsets but share one height.
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 48 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<BGR_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to ARGB_8U. Whatever value the extra destination channel receives is set by the
    /// converter overload, not by this loop.
    /// </summary>
    private unsafe static void Convert_Gray_32S_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 32 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<ARGB_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to ARGB_16U. Example: with dstBpp 8, target.X 3, target.Y 0 and stride 1024, row y
    /// = 0 begins 24 bytes into the target and row y = 1 at 1048.
    /// </summary>
    private unsafe static void Convert_Gray_32S_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 64 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<ARGB_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to BGRA_8U, the same loop with the BGRA_8U destination span choosing the overload.
    /// </summary>
    private unsafe static void Convert_Gray_32S_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 32 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<BGRA_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32S to BGRA_16U. A dstFormat whose BytesPerPixel disagrees with the span element size
    /// still shifts the row start by target.X * BytesPerPixel, while pixel positions within the row
    /// follow the element size.
    /// </summary>
    private unsafe static void Convert_Gray_32S_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32S>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 64 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<BGRA_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to Gray_8U, starting the float-source methods; only the source span type changes.
    /// CopyLinePixelsTo must deliver samples in the Gray_32F layout for this reinterpretation to
    /// hold. How out-of-range floats map into 8 bits is left to the converter.
    /// </summary>
    private unsafe static void Convert_Gray_32F_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 8 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          // The float-to-byte rule, including any clamping or scaling, is entirely inside this
          // Convert overload.
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to Gray_8S. The destination is one byte per pixel under the row comment, so row
    /// offsets reduce to stride * row + target.X.
    /// </summary>
    private unsafe static void Convert_Gray_32F_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 8 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_8S>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to Gray_16U. Example: target.X 10 with dstBpp 2 starts writing 20 bytes into each
    /// destination row.
    /// </summary>
    private unsafe static void Convert_Gray_32F_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 16 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to Gray_16S. The scratch row length depends only on source.Width, so a wide source
    /// with a narrow srcRect still reserves a full row on the stack.
    /// </summary>
    private unsafe static void Convert_Gray_32F_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 16 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_16S>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to Gray_32S, the reverse of Convert_Gray_32S_Gray_32F. Each direction calls its own
    /// overload, so a round trip reproduces the input only if the two overloads are inverses.
    /// </summary>
    private unsafe static void Convert_Gray_32F_Gray_32S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        // srcRect.X is a pixel column; the byte offset within the source row is left to
        // CopyLinePixelsTo.
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 32 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_32S>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to RGB_8U. One float gray sample becomes one multi-channel destination pixel per x.
    /// </summary>
    private unsafe static void Convert_Gray_32F_RGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 24 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<RGB_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to RGB_16U. With dstBpp 6 and srcRect.Width 50, each destination row receives 300
    /// bytes.
    /// </summary>
    private unsafe static void Convert_Gray_32F_RGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 48 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<RGB_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to BGR_8U; differs from the RGB_8U variant only by the destination element type.
    /// </summary>
    private unsafe static void Convert_Gray_32F_BGR_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 24 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<BGR_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to BGR_16U. Rows are processed strictly in order from y = 0, so each row's scratch
    /// contents belong to that row alone.
    /// </summary>
    private unsafe static void Convert_Gray_32F_BGR_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 48 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<BGR_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to ARGB_8U. The value written to the extra channel comes from this Convert
    /// overload.
    /// </summary>
    private unsafe static void Convert_Gray_32F_ARGB_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 32 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<ARGB_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to ARGB_16U. With dstBpp 8 and target.X 2, each destination row starts 16 bytes
    /// past its row base.
    /// </summary>
    private unsafe static void Convert_Gray_32F_ARGB_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 64 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<ARGB_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to BGRA_8U, the same scheme with a BGRA_8U destination span.
    /// </summary>
    private unsafe static void Convert_Gray_32F_BGRA_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 32 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<BGRA_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// Gray_32F to BGRA_16U. The target memory must stay valid and unmoved while the loop runs,
    /// since its Scan0 pointer is dereferenced directly.
    /// </summary>
    private unsafe static void Convert_Gray_32F_BGRA_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<Gray_32F>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        // Reuses the same scratch pointer every row; anything the previous row left beyond what
        // this call writes stays in the buffer but lies outside the span only if CopyLinePixelsTo
        // fills at least srcRect.Width pixels.
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 64 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<BGRA_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// RGB_8U to Gray_8U. The scratch row now holds colour pixels, so each srcSpan element covers a
    /// whole colour pixel that the converter reduces to one gray value.
    /// </summary>
    private unsafe static void Convert_RGB_8U_Gray_8U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<RGB_8U>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        // The source stride used for the scratch size comes from source.PixelFormat, so for a
        // colour source it is wider than for a gray source of the same width.
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 8 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_8U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// RGB_8U to Gray_8S, one signed byte per destination pixel.
    /// </summary>
    private unsafe static void Convert_RGB_8U_Gray_8S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<RGB_8U>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 8 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_8S>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// RGB_8U to Gray_16U. Example: dstBpp 2, target.X 4 and target.Y 1 with stride 640 put row y =
    /// 0 at 640 + 8 = 648 bytes past Scan0.
    /// </summary>
    private unsafe static void Convert_RGB_8U_Gray_16U(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<RGB_8U>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 16 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_16U>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
    /// <summary>
    /// RGB_8U to Gray_16S. It leaves bytes outside the destination rectangle untouched, so
    /// surrounding pixels in target keep their previous values.
    /// </summary>
    private unsafe static void Convert_RGB_8U_Gray_16S(IBitmapSource source, Rect srcRect, CopyDst target, PixelFormatInfo dstFormat)
    {
      var len = source.PixelFormat.GetStride(source.Width, true);
      var p = stackalloc byte[len];
      var buffer = new CopyDst(p, len);
      int dstBpp = dstFormat.BytesPerPixel;

      var srcSpan = new Span<RGB_8U>(buffer.Scan0.ToPointer(), srcRect.Width);
      for (var y = 0; y < srcRect.Height; y++) {
        source.CopyLinePixelsTo(buffer.Scan0, srcRect.Y + y, srcRect.X);

        // destination pointer row = Scan0 + stride * (dstY + y) + dstX * 16 / 8
        var scan0Dst = (byte*)target.Scan0.ToPointer() + ((long)target.Stride * (target.Y + y)) + target.X * dstBpp;
        var dstSpan = new Span<Gray_16S>(scan0Dst, srcRect.Width);

        for (var x = 0; x < srcRect.Width; ++x) {
          // Each call writes exactly one destination pixel, so the loop writes srcRect.Width
          // pixels per row and srcRect.Width * srcRect.Height in total.
          Converters.DefaultPixelConverter.Instance.Convert(ref srcSpan[x], ref dstSpan[x]);
        }
      }
    }
  }
}
