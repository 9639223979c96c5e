/*
 * Keeps a polygon as offsets from Location, so moving it changes only Location while Points
 * rebuilds the absolute positions. The geometry is built from the offsets scaled to view pixels.
 */
using System.Drawing;
using System.Linq;
using SharpDX.Mathematics.Interop;
using D2d = SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Objects
{
  /// <summary>
  /// A closed polygon through points in content coordinates. Location is the centre of its bounds;
  /// moving the object moves every point.
  /// </summary>
  public class PolygonObject : RoiObject, IMoveable
  {
    private readonly PointF[] _offsets;

    public PolygonObject(PointF[] points)
    {
      // Points (0,0) and (4,2) give bounds centre (2,1) and offsets (-2,-1) and (2,1); an empty
      // array leaves Location at (0,0) with no offsets.
      var bounds = points.Length < 1
        ? RectangleF.Empty
        : RectangleF.FromLTRB(points.Min(d => d.X), points.Min(d => d.Y), points.Max(d => d.X), points.Max(d => d.Y));
      Location = bounds.GetCenterF();
      _offsets = points.Select(d => new PointF(d.X - Location.X, d.Y - Location.Y)).ToArray();
    }

    public PointF[] Points => _offsets.Select(d => new PointF(Location.X + d.X, Location.Y + d.Y)).ToArray();

    protected override D2d.Geometry CreateGeometry(D2d.Factory factory, IViewPort viewPort)
    {
      // Fewer than two points make no figure and no geometry.
      if (_offsets.Length < 2) return null;

      // Offsets are in content units; multiplying by Scale gives view pixels around Location.
      var scale = viewPort.Scale;
      return factory.CreatePathGeometry().OpenAction(sink =>
      {
        sink.BeginFigure(new RawVector2(_offsets[0].X * scale, _offsets[0].Y * scale), D2d.FigureBegin.Filled);
        foreach (var p in _offsets.Skip(1))
        {
          sink.AddLine(new RawVector2(p.X * scale, p.Y * scale));
        }

        sink.EndFigure(D2d.FigureEnd.Closed);
      });
    }

    public void MoveOffset(float x, float y)
    {
      Location = Location.OffsetPoint(x, y);
    }
  }
}
