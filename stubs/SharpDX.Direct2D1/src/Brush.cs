// Stand-in for the SharpDX.Direct2D1 package: brushes and stroke styles, turned into
// System.Drawing brushes and pens when something is drawn.
using System;
using System.Drawing.Drawing2D;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct2D1
{
    internal static class Gdi
    {
        internal static System.Drawing.Color ToColor(RawColor4 c)
        {
            return System.Drawing.Color.FromArgb(ToByte(c.A), ToByte(c.R), ToByte(c.G), ToByte(c.B));
        }

        private static int ToByte(float v)
        {
            return (int)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f);
        }

        internal static System.Drawing.Drawing2D.Matrix ToMatrix(RawMatrix3x2 m)
        {
            return new System.Drawing.Drawing2D.Matrix(m.M11, m.M12, m.M21, m.M22, m.M31, m.M32);
        }

        /// <summary>
        /// Direct2D rectangles keep edges and may be inverted; GDI+ wants a positive size.
        /// </summary>
        internal static System.Drawing.RectangleF ToRect(RawRectangleF r)
        {
            return System.Drawing.RectangleF.FromLTRB(Math.Min(r.Left, r.Right), Math.Min(r.Top, r.Bottom),
                Math.Max(r.Left, r.Right), Math.Max(r.Top, r.Bottom));
        }
    }

    public abstract class Brush : Resource
    {
        internal Brush(RenderTarget renderTarget) : base(renderTarget.Factory)
        {
        }

        public float Opacity { get; set; } = 1f;

        internal abstract System.Drawing.Brush CreateGdiBrush();
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(RenderTarget renderTarget, RawColor4 color) : base(renderTarget)
        {
            Color = color;
        }

        public RawColor4 Color { get; set; }

        internal override System.Drawing.Brush CreateGdiBrush()
        {
            var c = Color;
            c.A *= Opacity;
            return new System.Drawing.SolidBrush(Gdi.ToColor(c));
        }
    }

    /// <summary>
    /// Paints with a bitmap laid out from the origin of the drawing's coordinates; Wrap repeats it.
    /// </summary>
    public class BitmapBrush : Brush
    {
        public BitmapBrush(RenderTarget renderTarget, Bitmap bitmap) : base(renderTarget)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; set; }

        public ExtendMode ExtendModeX { get; set; }

        public ExtendMode ExtendModeY { get; set; }

        /// <summary>
        /// Opacity is not applied here, unlike Direct2D, which scales the bitmap's alpha by it. The
        /// two extend modes also collapse into one GDI+ wrap mode, so Mirror on either axis mirrors
        /// both axes, while Direct2D keeps each axis separate.
        /// </summary>
        internal override System.Drawing.Brush CreateGdiBrush()
        {
            if (Bitmap?.Pixels == null)
            {
                return new System.Drawing.SolidBrush(System.Drawing.Color.Transparent);
            }

            var wrap = ExtendModeX == ExtendMode.Mirror || ExtendModeY == ExtendMode.Mirror
                ? WrapMode.TileFlipXY
                : ExtendModeX == ExtendMode.Clamp && ExtendModeY == ExtendMode.Clamp
                    ? WrapMode.Clamp
                    : WrapMode.Tile;
            return new System.Drawing.TextureBrush(Bitmap.Pixels, wrap);
        }
    }

    public class StrokeStyle : Resource
    {
        private readonly float[] _dashes;

        public StrokeStyle(Factory factory, StrokeStyleProperties properties) : this(factory, properties, null)
        {
        }

        public StrokeStyle(Factory factory, StrokeStyleProperties properties, float[] dashes) : base(factory)
        {
            Properties = properties;
            _dashes = dashes;
        }

        internal StrokeStyleProperties Properties { get; }

        /// <summary>
        /// Only the dash pattern and dash offset are carried over. Caps, line join and miter limit
        /// in the properties are ignored, though Direct2D applies them.
        /// </summary>
        internal void ApplyTo(System.Drawing.Pen pen)
        {
            switch (Properties.DashStyle)
            {
                case DashStyle.Dash:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    break;
                case DashStyle.Dot:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    break;
                case DashStyle.DashDot:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
                    break;
                case DashStyle.DashDotDot:
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
                    break;
                case DashStyle.Custom:
                    // Direct2D and GDI+ both measure dashes in stroke widths; GDI+ refuses zero lengths.
                    if (_dashes != null && _dashes.Length > 1)
                    {
                        pen.DashPattern = Array.ConvertAll(_dashes, d => Math.Max(d, 0.01f));
                    }

                    break;
            }

            pen.DashOffset = Properties.DashOffset;
        }
    }
}
