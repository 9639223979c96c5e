// Stand-in for the SharpDX.Direct2D1 package: the back buffer of a window. Drawing goes into a
// System.Drawing bitmap the size of the window's client area, which is copied into the window
// when the drawing ends.
using System;
using System.Drawing;
using System.Windows.Forms;
using GdiBitmap = System.Drawing.Bitmap;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SharpDX.Direct2D1
{
    internal sealed class WindowTarget : IDisposable
    {
        private GdiBitmap _pixels;

        internal WindowTarget(IntPtr hwnd)
        {
            Hwnd = hwnd;
        }

        internal IntPtr Hwnd { get; }

        internal GdiBitmap Pixels => _pixels ?? Prepare();

        /// <summary>
        /// The window a swap chain's back buffer belongs to, from the swap chain's description.
        /// </summary>
        internal static WindowTarget FromSurface(SharpDX.DXGI.Surface surface)
        {
            using (var swapChain = surface.GetParent<SharpDX.DXGI.SwapChain>())
            {
                return new WindowTarget(swapChain.Description.OutputHandle);
            }
        }

        /// <summary>
        /// Makes the buffer match the window's client size (at least 1 x 1).
        /// </summary>
        internal GdiBitmap Prepare()
        {
            var control = Control.FromHandle(Hwnd);
            var size = control?.ClientSize ?? new Size(1, 1);
            var width = Math.Max(1, size.Width);
            var height = Math.Max(1, size.Height);
            if (_pixels == null || _pixels.Width != width || _pixels.Height != height)
            {
                _pixels?.Dispose();
                _pixels = new GdiBitmap(width, height, GdiPixelFormat.Format32bppPArgb);
            }

            return _pixels;
        }

        internal void Present()
        {
            var control = Control.FromHandle(Hwnd);
            if (_pixels == null || control == null || control.IsDisposed || !control.IsHandleCreated)
            {
                return;
            }

            using (var g = control.CreateGraphics())
            {
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.DrawImageUnscaled(_pixels, 0, 0);
            }
        }

        public void Dispose()
        {
            _pixels?.Dispose();
            _pixels = null;
        }
    }
}
