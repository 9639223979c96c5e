/*
 * Exposes an OpenCV Mat through IBitmapData without copying pixels. The constructor maps the Mat's
 * type to a PixelFormatInfo and hands the Mat's data pointer, size and row step to a
 * BitmapDataCore. That core serves the geometry, copy and disposal members. The Mat itself is
 * disposed with the adapter only if the construction flag asks for it.
 */
using System.Diagnostics;
using SysaLix.Imaging.Diagnostics;
using SysaLix.Imaging.GDI.Diagnostics;
using OpenCvSharp;

namespace SysaLix.Imaging.OpenCvSharp
{
    /// <summary>
    /// Represent OpenCV Mat
    /// </summary>
    [DebuggerDisplay("{DebugDisplay,nq}")]
    public sealed class MatAdapter : IBitmapData
    {
        /// <summary>
        /// When false, the caller owns the Mat and must keep it alive while the adapter is used,
        /// because the core points into its memory.
        /// </summary>
        private readonly bool _autoDispose;
        private readonly BitmapDataCore _bitmapDataCore;

        private string DebugDisplay => DebugDisplayHelper.GetDebugDisplayText(this);

        public Mat Source { get; }

        public nint Scan0 => _bitmapDataCore.Scan0;

        /// <summary>
        /// Image Width in pixels
        /// </summary>
        public int Width => _bitmapDataCore.Width;

        /// <summary>
        /// Image Height in pixels
        /// </summary>
        public int Height => _bitmapDataCore.Height;

        /// <summary>
        /// The number of bytes in a scan line
        /// </summary>
        public int Stride => _bitmapDataCore.Stride;

        /// <summary>
        /// Format of the pixel
        /// </summary>
        public PixelFormatInfo PixelFormat => _bitmapDataCore.PixelFormat;

        public bool IsDisposed => _bitmapDataCore.IsDisposed;

        public int BytesPerPixel => _bitmapDataCore.BytesPerPixel;

        public MatAdapter(Mat mat, bool autoDispose = false)
        {
            _autoDispose = autoDispose;

            Source = mat;
            var matType = mat.Type();

            // Only 8-bit 1-, 3- and 4-channel, 16-bit single-channel and 32-bit float
            // single-channel Mats map to a format. Any other type throws here.
            var pixelFormat = MatHelper.GetPixelFormat(matType);
            if (pixelFormat == PixelFormatInfo.NotSupported)
            {
                throw new System.NotSupportedException($"{matType} is not supported.");
            }

            // Step is the row size in bytes, which can exceed width times pixel size, for example
            // in a sub-region of a larger Mat.
            _bitmapDataCore = new BitmapDataCore(mat.Data, mat.Width, mat.Height, (int)mat.Step(), pixelFormat);
        }

        public void CopyPixelsTo(Rect thisRect, CopyDst target)
        {
            _bitmapDataCore.CopyPixelsTo(thisRect, target);
        }

        public void Dispose()
        {
            _bitmapDataCore?.Dispose();
            if (_autoDispose)
            {
                Source?.Dispose();
            }
        }
    }
}
