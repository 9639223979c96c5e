/*
 * Draws a two-line cross at Location. The point is mapped to view coordinates first, and both
 * lines are then drawn under the screen transform, so arm length and line width stay in pixels at
 * any zoom.
 */
using System.Drawing;
using SharpDX.Mathematics.Interop;

namespace SysaLix.EasyCanvas.Overlays
{
  /// <summary>
  /// A cross at Location (content coordinates), Size view pixels from its centre to each end.
  /// </summary>
  public class CrossMarker : IPaint
  {
    public bool Visible { get; set; } = true;

    public Color Color { get; set; } = Color.Red;

    public PointF Location { get; set; }

    public float Size { get; set; } = 10f;

    public float LineWidth { get; set; } = 1f;

    public void Paint(PaintContext e)
    {
      if (!Visible) return;

      var c = e.ViewPort.ToViewPoint(Location);
      e.TransformAction(TransformType.Screen, render =>
      {
        // A new brush is made for each paint and disposed after both lines, so a colour change
        // shows on the next frame.
        using (var brush = render.CreateSolidColorBrush(Color.ToD2DColor()))
        {
          render.DrawLine(new RawVector2(c.X - Size, c.Y), new RawVector2(c.X + Size, c.Y), brush, LineWidth);
          render.DrawLine(new RawVector2(c.X, c.Y - Size), new RawVector2(c.X, c.Y + Size), brush, LineWidth);
        }
      });
    }
  }
}
