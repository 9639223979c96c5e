// Stand-in for the SharpDX.Direct2D1 package: render targets that draw with System.Drawing into
// a bitmap between BeginDraw and EndDraw; window targets then copy it into their window.
using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using SharpDX.Mathematics.Interop;
using GdiBitmap = System.Drawing.Bitmap;
using GdiGraphics = System.Drawing.Graphics;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SharpDX.Direct2D1
{
    public abstract class RenderTarget : Resource
    {
        private static readonly RawMatrix3x2 IdentityMatrix = new RawMatrix3x2(1, 0, 0, 1, 0, 0);

        private GdiGraphics _graphics;
        private GdiBitmap _surface;

        internal RenderTarget(Factory factory, RenderTargetProperties properties) : base(factory)
        {
            PixelFormat = properties.PixelFormat.Format == SharpDX.DXGI.Format.Unknown
                ? new PixelFormat(SharpDX.DXGI.Format.B8G8R8A8_UNorm, AlphaMode.Premultiplied)
                : properties.PixelFormat;
            Transform = IdentityMatrix;
        }

        public RawMatrix3x2 Transform { get; set; }

        /// <summary>
        /// The largest bitmap side, as Direct2D on common hardware.
        /// </summary>
        public int MaximumBitmapSize => 16384;

        public PixelFormat PixelFormat { get; }

        /// <summary>
        /// Before the first BeginDraw there is no surface yet, so this stub reports 0 by 0.
        /// Direct2D knows a target's pixel size from the time the target is created.
        /// </summary>
        public Size2 PixelSize => _surface == null ? new Size2(0, 0) : new Size2(_surface.Width, _surface.Height);

        /// <summary>
        /// Size is the pixel size unchanged, because DpiX and DpiY of the properties are never read
        /// here. Direct2D instead gives Size in device-independent pixels, scaled by the target's
        /// DPI.
        /// </summary>
        public Size2F Size => new Size2F(PixelSize.Width, PixelSize.Height);

        /// <summary>
        /// The bitmap the next drawing goes into.
        /// </summary>
        internal abstract GdiBitmap AcquireSurface();

        /// <summary>
        /// Called when a drawing has ended.
        /// </summary>
        internal virtual void PresentSurface(GdiBitmap surface)
        {
        }

        public void BeginDraw()
        {
            if (_graphics != null)
            {
                throw new InvalidOperationException("BeginDraw was called twice.");
            }

            _surface = AcquireSurface();
            _graphics = GdiGraphics.FromImage(_surface);
        }

        public void EndDraw()
        {
            if (_graphics == null)
            {
                throw new InvalidOperationException("EndDraw without BeginDraw.");
            }

            _graphics.Dispose();
            _graphics = null;
            PresentSurface(_surface);
        }

        public void Clear(RawColor4? clearColor)
        {
            var g = Graphics();
            g.ResetTransform();
            g.Clear(Gdi.ToColor(clearColor ?? new RawColor4(0, 0, 0, 0)));
        }

        public void DrawLine(RawVector2 point0, RawVector2 point1, Brush brush)
        {
            DrawLine(point0, point1, brush, 1f, null);
        }

        public void DrawLine(RawVector2 point0, RawVector2 point1, Brush brush, float strokeWidth)
        {
            DrawLine(point0, point1, brush, strokeWidth, null);
        }

        public void DrawLine(RawVector2 point0, RawVector2 point1, Brush brush, float strokeWidth, StrokeStyle strokeStyle)
        {
            using (var pen = CreatePen(brush, strokeWidth, strokeStyle))
            {
                Prepare().DrawLine(pen, point0.X, point0.Y, point1.X, point1.Y);
            }
        }

        public void DrawRectangle(RawRectangleF rect, Brush brush)
        {
            DrawRectangle(rect, brush, 1f, null);
        }

        public void DrawRectangle(RawRectangleF rect, Brush brush, float strokeWidth)
        {
            DrawRectangle(rect, brush, strokeWidth, null);
        }

        public void DrawRectangle(RawRectangleF rect, Brush brush, float strokeWidth, StrokeStyle strokeStyle)
        {
            var r = Gdi.ToRect(rect);
            using (var pen = CreatePen(brush, strokeWidth, strokeStyle))
            {
                Prepare().DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
            }
        }

        public void FillRectangle(RawRectangleF rect, Brush brush)
        {
            using (var b = brush.CreateGdiBrush())
            {
                Prepare().FillRectangle(b, Gdi.ToRect(rect));
            }
        }

        public void DrawEllipse(Ellipse ellipse, Brush brush)
        {
            DrawEllipse(ellipse, brush, 1f, null);
        }

        public void DrawEllipse(Ellipse ellipse, Brush brush, float strokeWidth)
        {
            DrawEllipse(ellipse, brush, strokeWidth, null);
        }

        public void DrawEllipse(Ellipse ellipse, Brush brush, float strokeWidth, StrokeStyle strokeStyle)
        {
            var rx = Math.Abs(ellipse.RadiusX);
            var ry = Math.Abs(ellipse.RadiusY);
            using (var pen = CreatePen(brush, strokeWidth, strokeStyle))
            {
                Prepare().DrawEllipse(pen, ellipse.Point.X - rx, ellipse.Point.Y - ry, rx * 2, ry * 2);
            }
        }

        public void DrawGeometry(Geometry geometry, Brush brush)
        {
            DrawGeometry(geometry, brush, 1f, null);
        }

        public void DrawGeometry(Geometry geometry, Brush brush, float strokeWidth)
        {
            DrawGeometry(geometry, brush, strokeWidth, null);
        }

        public void DrawGeometry(Geometry geometry, Brush brush, float strokeWidth, StrokeStyle strokeStyle)
        {
            using (var pen = CreatePen(brush, strokeWidth, strokeStyle))
            {
                Prepare().DrawPath(pen, geometry.StrokePath);
            }
        }

        public void FillGeometry(Geometry geometry, Brush brush)
        {
            using (var b = brush.CreateGdiBrush())
            {
                Prepare().FillPath(b, geometry.FillPath);
            }
        }

        public void DrawBitmap(Bitmap bitmap, RawRectangleF destinationRectangle, float opacity, BitmapInterpolationMode interpolationMode)
        {
            var pixels = bitmap.Pixels;
            if (pixels == null)
            {
                return;
            }

            var mode = interpolationMode == BitmapInterpolationMode.NearestNeighbor
                ? System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor
                : System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            DrawPixels(pixels, Gdi.ToRect(destinationRectangle), mode, opacity);
        }

        /// <summary>
        /// Draws a whole image into dest (in the current transform). Only the part that can be seen
        /// on the surface is drawn, so a large image costs no more than the surface.
        /// </summary>
        internal void DrawPixels(GdiBitmap pixels, System.Drawing.RectangleF dest, System.Drawing.Drawing2D.InterpolationMode mode, float opacity)
        {
            if (dest.Width <= 0 || dest.Height <= 0)
            {
                return;
            }

            var g = Prepare();
            g.InterpolationMode = mode;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            var src = new System.Drawing.RectangleF(0, 0, pixels.Width, pixels.Height);

            var m = Transform;
            if (m.M12 == 0 && m.M21 == 0 && m.M11 > 0 && m.M22 > 0)
            {
                // The surface in drawing coordinates, one pixel wider on each side for filtering.
                var visible = System.Drawing.RectangleF.FromLTRB(
                    (-1 - m.M31) / m.M11, (-1 - m.M32) / m.M22,
                    (_surface.Width + 1 - m.M31) / m.M11, (_surface.Height + 1 - m.M32) / m.M22);
                var part = System.Drawing.RectangleF.Intersect(dest, visible);
                if (part.Width <= 0 || part.Height <= 0)
                {
                    return;
                }

                var sx = pixels.Width / dest.Width;
                var sy = pixels.Height / dest.Height;
                if (mode == System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor)
                {
                    // Whole source pixels keep the blocks of a zoomed image in place.
                    var left = (float)Math.Floor((part.Left - dest.Left) * sx);
                    var top = (float)Math.Floor((part.Top - dest.Top) * sy);
                    var right = (float)Math.Min(pixels.Width, Math.Ceiling((part.Right - dest.Left) * sx));
                    var bottom = (float)Math.Min(pixels.Height, Math.Ceiling((part.Bottom - dest.Top) * sy));
                    src = System.Drawing.RectangleF.FromLTRB(left, top, right, bottom);
                }
                else
                {
                    src = new System.Drawing.RectangleF((part.Left - dest.Left) * sx, (part.Top - dest.Top) * sy, part.Width * sx, part.Height * sy);
                }

                dest = new System.Drawing.RectangleF(dest.Left + src.Left / sx, dest.Top + src.Top / sy, src.Width / sx, src.Height / sy);
            }

            using (var attributes = new ImageAttributes())
            {
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                if (opacity < 1f)
                {
                    attributes.SetColorMatrix(new ColorMatrix { Matrix33 = Math.Max(0f, opacity) });
                }

                // The corners are transformed here: libgdiplus leaves the world transform out when
                // it draws an image onto a parallelogram.
                var corners = new[]
                {
                    new System.Drawing.PointF(dest.Left, dest.Top),
                    new System.Drawing.PointF(dest.Right, dest.Top),
                    new System.Drawing.PointF(dest.Left, dest.Bottom),
                };
                using (var matrix = Gdi.ToMatrix(Transform))
                {
                    matrix.TransformPoints(corners);
                }

                g.ResetTransform();
                g.DrawImage(pixels, corners, src, System.Drawing.GraphicsUnit.Pixel, attributes);
            }
        }

        private static System.Drawing.Pen CreatePen(Brush brush, float strokeWidth, StrokeStyle strokeStyle)
        {
            System.Drawing.Pen pen;
            using (var b = brush.CreateGdiBrush())
            {
                pen = new System.Drawing.Pen(b, strokeWidth);
            }

            strokeStyle?.ApplyTo(pen);
            return pen;
        }

        private GdiGraphics Graphics()
        {
            if (_graphics == null)
            {
                throw new InvalidOperationException("Drawing outside BeginDraw and EndDraw.");
            }

            return _graphics;
        }

        /// <summary>
        /// The drawing surface with the current transform applied.
        /// </summary>
        private GdiGraphics Prepare()
        {
            var g = Graphics();
            using (var matrix = Gdi.ToMatrix(Transform))
            {
                g.Transform = matrix;
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            g.PixelOffsetMode = PixelOffsetMode.Default;
            return g;
        }

        protected override void DisposeCore()
        {
            _graphics?.Dispose();
            _graphics = null;
        }
    }

    /// <summary>
    /// Draws into a window.
    /// </summary>
    public class WindowRenderTarget : RenderTarget
    {
        private readonly WindowTarget _window;

        public WindowRenderTarget(Factory factory, RenderTargetProperties renderTargetProperties,
            HwndRenderTargetProperties hwndProperties) : base(factory, renderTargetProperties)
        {
            // Only the window handle is kept, and hwndProperties.PixelSize and PresentOptions are
            // ignored. Direct2D sizes the target's buffer from PixelSize and presents according to
            // PresentOptions.
            _window = new WindowTarget(hwndProperties.Hwnd);
        }

        /// <summary>
        /// The buffer follows the window's client size at each drawing.
        /// </summary>
        public void Resize(Size2 pixelSize)
        {
        }

        internal override GdiBitmap AcquireSurface() => _window.Prepare();

        internal override void PresentSurface(GdiBitmap surface) => _window.Present();

        protected override void DisposeCore()
        {
            base.DisposeCore();
            _window.Dispose();
        }
    }

    /// <summary>
    /// Draws into a WIC bitmap.
    /// </summary>
    public class WicRenderTarget : RenderTarget
    {
        private readonly SharpDX.WIC.Bitmap _bitmap;
        private GdiBitmap _view;

        public WicRenderTarget(Factory factory, SharpDX.WIC.Bitmap wicBitmap, RenderTargetProperties renderTargetProperties)
            : base(factory, renderTargetProperties)
        {
            _bitmap = wicBitmap;
        }

        internal override GdiBitmap AcquireSurface()
        {
            _view?.Dispose();
            _view = _bitmap.CreateGdiView();
            return _view;
        }

        protected override void DisposeCore()
        {
            base.DisposeCore();
            _view?.Dispose();
            _view = null;
        }
    }

    /// <summary>
    /// Draws into a GDI device context: the drawing is copied into it when it ends.
    /// </summary>
    public class DeviceContextRenderTarget : RenderTarget
    {
        private IntPtr _hdc;
        private System.Drawing.Rectangle _area;
        private GdiBitmap _buffer;

        public DeviceContextRenderTarget(Factory factory, RenderTargetProperties properties) : base(factory, properties)
        {
        }

        public void BindDeviceContext(IntPtr hDC, RawRectangle subRectRef)
        {
            _hdc = hDC;
            _area = System.Drawing.Rectangle.FromLTRB(subRectRef.Left, subRectRef.Top, subRectRef.Right, subRectRef.Bottom);
        }

        internal override GdiBitmap AcquireSurface()
        {
            var width = Math.Max(1, _area.Width);
            var height = Math.Max(1, _area.Height);
            if (_buffer == null || _buffer.Width != width || _buffer.Height != height)
            {
                _buffer?.Dispose();
                _buffer = new GdiBitmap(width, height, GdiPixelFormat.Format32bppPArgb);
            }

            return _buffer;
        }

        internal override void PresentSurface(GdiBitmap surface)
        {
            if (_hdc == IntPtr.Zero)
            {
                return;
            }

            using (var g = GdiGraphics.FromHdc(_hdc))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImageUnscaled(surface, _area.Left, _area.Top);
            }
        }

        protected override void DisposeCore()
        {
            base.DisposeCore();
            _buffer?.Dispose();
            _buffer = null;
        }
    }

    /// <summary>
    /// Draws into its target bitmap (on a window's back buffer, into the window) and runs effects.
    /// </summary>
    public class DeviceContext : RenderTarget
    {
        /// <summary>
        /// The options argument is ignored, and the base gets default properties. Direct2D applies
        /// the options it is given, such as EnableMultithreadedOptimizations.
        /// </summary>
        public DeviceContext(Device device, DeviceContextOptions options)
            : base(device.Factory, new RenderTargetProperties())
        {
        }

        public Image Target { get; set; }

        internal override GdiBitmap AcquireSurface()
        {
            var bitmap = Target as Bitmap ?? throw new InvalidOperationException("The device context has no target bitmap.");
            return bitmap.Window != null ? bitmap.Window.Prepare() : bitmap.Pixels;
        }

        internal override void PresentSurface(GdiBitmap surface)
        {
            (Target as Bitmap)?.Window?.Present();
        }

        /// <summary>
        /// Draws the effect's output at the origin of the current transform.
        /// </summary>
        public void DrawImage(Effect effect, InterpolationMode interpolationMode = InterpolationMode.Linear,
            CompositeMode compositeMode = CompositeMode.SourceOver)
            => DrawImage(effect, new RawVector2(0, 0), interpolationMode, compositeMode);

        /// <summary>
        /// Draws the effect's output at the offset in the current transform.
        /// </summary>
        public void DrawImage(Effect effect, RawVector2 targetOffset, InterpolationMode interpolationMode = InterpolationMode.Linear,
            CompositeMode compositeMode = CompositeMode.SourceOver)
        {
            var output = effect.GetOutput();
            if (output == null)
            {
                return;
            }

            // Only NearestNeighbor is kept as it is. Cubic, MultiSampleLinear, Anisotropic and
            // HighQualityCubic all draw bilinear in this stub, where Direct2D filters with each
            // one. compositeMode is never read, so every effect is drawn source-over, whereas
            // Direct2D honours the composite mode passed in.
            var mode = interpolationMode == InterpolationMode.NearestNeighbor
                ? System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor
                : System.Drawing.Drawing2D.InterpolationMode.Bilinear;
            DrawPixels(output, new System.Drawing.RectangleF(targetOffset.X, targetOffset.Y, output.Width, output.Height), mode, 1f);
        }
    }
}
