using System.Drawing;
using SysaLix.EasyCanvas.Style;
using SharpDX.Mathematics.Interop;
using D2d = SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Shapes
{
  /// <summary>
  /// A marker drawn at Location (content coordinates), Size view pixels wide whatever the scale.
  /// </summary>
  public class PointShape : IPaint
  {
    public enum ShapeStyle
    {
      Cross,
      Circle,
      CrossWithCircle
    }

    public GeometryStyle Style { get; set; } = new GeometryStyle();

    public PointF Location { get; set; }

    public ShapeStyle Shape { get; set; } = ShapeStyle.Cross;

    /// <summary>
    /// Half the width of the cross and the radius of the circle, in view pixels.
    /// </summary>
    public float Size { get; set; } = 6f;

    public void Paint(PaintContext e)
    {
      var c = e.ViewPort.ToViewPoint(Location);
      e.TransformAction(TransformType.Screen, render =>
      {
        using (var brush = render.CreateBrush(Style.Stroke))
        {
          var width = Style.Stroke.StrokeWidth;
          if (Shape != ShapeStyle.Circle)
          {
            render.DrawLine(new RawVector2(c.X - Size, c.Y), new RawVector2(c.X + Size, c.Y), brush, width);
            render.DrawLine(new RawVector2(c.X, c.Y - Size), new RawVector2(c.X, c.Y + Size), brush, width);
          }

          if (Shape != ShapeStyle.Cross)
          {
            render.DrawEllipse(new D2d.Ellipse(new RawVector2(c.X, c.Y), Size, Size), brush, width);
          }
        }
      });
    }
  }
}
