/*
 * Draws a rectangle centred on Location whose content size is scaled by the view's Scale; Width
 * and Height are virtual for subclasses.
 */
using D2d = SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Objects
{
  /// <summary>
  /// A rectangle of Width x Height content units centred on Location.
  /// </summary>
  public class RectObject : RoiObject, IMoveable
  {
    public virtual float Width { get; set; }

    public virtual float Height { get; set; }

    protected float GetDrawWidth(float scale) => Width * scale;

    protected float GetDrawHeight(float scale) => Height * scale;

    protected override D2d.Geometry CreateGeometry(D2d.Factory factory, IViewPort viewPort)
    {
      var w = GetDrawWidth(viewPort.Scale);
      var h = GetDrawHeight(viewPort.Scale);
      // Half-size offsets centre it on the origin: Width 10 at Scale 2 spans -10 to 10.
      return factory.CreateRectangleGeometry(-w / 2, -h / 2, w, h);
    }

    public virtual void MoveOffset(float x, float y)
    {
      Location = Location.OffsetPoint(x, y);
    }
  }
}
