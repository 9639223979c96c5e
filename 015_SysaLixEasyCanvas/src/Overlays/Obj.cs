/*
 * Draws a crosshair through the control's center: one horizontal and one vertical line spanning
 * the view port, drawn with Color and LineWidth; ViewPort must be set before painting, and nothing
 * is drawn while the crosshair is hidden.
 */
using System.Drawing;
using SysaLix.EasyCanvas.D2DExtensions;
using SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Overlays
{
    public class Obj : IPaint
    {
        #region Implementation of IPaint

        public float LineWidth { get; set; } = 1F;
        public bool Visible { get; set; } = true;
        public IViewPort ViewPort { get; set; }
        public PointF Location { get; set; }
        public Color Color { get; set; } = Color.FromArgb(128, 128, 128);

        public void Paint(PaintContext e)
        {
            if (!Visible) return;

            using (var brush = e.RenderTarget.CreateSolidColorBrush(Color.ToD2DColor()))
            {
                // Both lines cross at the point GetCtrlCenter returns, and their ends reach the
                // edges of the view port.
                var ctrlCenter = ViewPort.GetCtrlCenter();
                e.RenderTarget.DrawLine(brush, LineWidth, new SharpDX.Mathematics.Interop.RawVector2(0, ctrlCenter.Y),
                    new SharpDX.Mathematics.Interop.RawVector2(ViewPort.ViewPortSize.Width, ctrlCenter.Y));
                e.RenderTarget.DrawLine(brush, LineWidth, new SharpDX.Mathematics.Interop.RawVector2(ctrlCenter.X, 0),
                    new SharpDX.Mathematics.Interop.RawVector2(ctrlCenter.X, ViewPort.ViewPortSize.Height));
            }
        }

        #endregion
    }
}
