using System.Drawing;
using SharpDX.Mathematics.Interop;
using D2d = SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Objects
{
  /// <summary>
  /// A point at Location, drawn as a dot of Color, Radius view pixels wide, whatever the scale.
  /// </summary>
  public class PointObject : RoiObject, IMoveable
  {
    public Color Color { get; set; } = Color.Red;

    public float Radius { get; set; } = 3f;

    protected override D2d.Geometry CreateGeometry(D2d.Factory factory, IViewPort viewPort)
    {
      return factory.CreateEllipseGeometry(new D2d.Ellipse(new RawVector2(), Radius, Radius));
    }

    public override void PaintNormal(PaintContext e)
    {
      if (Geometry != null)
      {
        using (var brush = e.RenderTarget.CreateSolidColorBrush(Color.ToD2DColor()))
        {
          e.RenderTarget.FillGeometry(Geometry, brush);
        }
      }

      base.PaintNormal(e);
    }

    public void MoveOffset(float x, float y)
    {
      Location = Location.OffsetPoint(x, y);
    }
  }
}
