/*
 * Draws a grid along pixel boundaries once the view is zoomed to at least MinScale. It takes the
 * visible rectangle in real coordinates from ViewPort, draws one line for each whole unit across
 * it in both directions, and maps every end point to view coordinates.
 */
using System.Drawing;
using SysaLix.EasyCanvas.D2DExtensions;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using Color = System.Drawing.Color;

namespace SysaLix.EasyCanvas.Overlays
{
    public class PixelBorder : IPaint
    {
        public float Opacity { get; set; } = 0.2F;
        public float LineWidth { get; set; } = 1F;
        public bool Visible { get; set; } = true;
        public float MinScale { get; set; } = 8;
        public IViewPort ViewPort { get; set; }

        public Color Color { get; set; } = Color.FromArgb(128, 128, 128);

        #region Implementation of IPaint

        public void Paint(PaintContext e)
        {
            // Below MinScale each pixel is less than 8 view units wide at the default setting, so
            // the lines would crowd together and the grid is skipped.
            if (!Visible || ViewPort.Scale < MinScale) return;

            using (var brush = e.RenderTarget.CreateSolidColorBrush(Color.ToD2DColor()))
            {
                var rectF = ViewPort.GetRealRect();
                // The bounds are truncated to int, so a visible range from 10.6 to 13.2 draws
                // lines at x = 10, 11, 12 and 13.
                for (int x = (int)rectF.Left; x <= (int)rectF.Right; x++)
                    e.RenderTarget.DrawLine(brush, LineWidth,
                        ViewPort.ToViewPoint(new PointF(x, rectF.Top)).ToD2DPointF(),
                        ViewPort.ToViewPoint(new PointF(x, rectF.Bottom)).ToD2DPointF());
                for (int y = (int)rectF.Top; y <= (int)rectF.Bottom; y++)
                    e.RenderTarget.DrawLine(brush, LineWidth, ViewPort.ToViewPoint(new PointF(rectF.Left, y)).ToD2DPointF(),
                        ViewPort.ToViewPoint(new PointF(rectF.Right, y)).ToD2DPointF());
            }
        }

        #endregion
    }
}
