using System.Drawing;
using Matrix3x2 = SharpDX.Matrix3x2;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// Maps content (real) coordinates to control (view) coordinates: view = real * Scale + PhysicalOffset.
  /// </summary>
  public interface IViewPort
  {
    SizeF ViewPortSize { get; set; }

    PointF PhysicalOffset { get; set; }

    float Scale { get; set; }

    /// <summary>
    /// The translation by PhysicalOffset.
    /// </summary>
    Matrix3x2 OriginTransform { get; }

    bool IsEmpty { get; }

    PointF ToRealPoint(PointF ctrlPoint);

    PointF ToViewPoint(PointF realPoint);
  }
}
