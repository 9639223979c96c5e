using System.Drawing;
using System.Windows.Forms;
using SharpDX.Direct2D1;
using Matrix3x2 = SharpDX.Matrix3x2;
using Size = System.Drawing.Size;

namespace SysaLix.EasyCanvas
{
  public interface IRoiObject
  {
    /// <summary>
    /// Maps control coordinates to the object's own (view pixels around Location).
    /// </summary>
    Matrix3x2 TransformInvert { get; }
  }

  public interface IRotatable : IRoiObject
  {
    /// <summary>
    /// Degrees, clockwise.
    /// </summary>
    float Angle { get; set; }

    /// <summary>
    /// The point it turns about, in control coordinates.
    /// </summary>
    PointF GetRefPoint(IViewPort viewPort);
  }

  public interface IMoveable
  {
    void MoveOffset(float x, float y);
  }

  public interface IChangeSize
  {
    void ChangeSize(float addX, float addY);
  }

  public interface IBounds
  {
    /// <summary>
    /// The area taken, in content coordinates.
    /// </summary>
    RectangleF GetBounds();
  }

  /// <summary>
  /// An image that gives a Direct2D bitmap for a render target.
  /// </summary>
  public interface IImageSource
  {
    Size Size { get; }

    SharpDX.Direct2D1.Bitmap GetBitmap(RenderTarget renderTarget);
  }

  public interface ICursor
  {
    Cursor Cursor { get; }
  }
}
