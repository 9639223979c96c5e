using System.Drawing;
using SharpDX.Direct2D1;
using SharpDX.Mathematics.Interop;
using Bitmap = SharpDX.Direct2D1.Bitmap;
using Matrix3x2 = SharpDX.Matrix3x2;

namespace SysaLix.EasyCanvas.Overlays
{
  /// <summary>
  /// An ImageDisplay that can brighten the image: with EnhanceBrightness each colour channel goes
  /// through the Direct2D brightness curve set by WhitePoint and BlackPoint (x input, y output,
  /// 0 to 1). The defaults, WhitePoint (0, 0) and BlackPoint (1, 1), leave the image as it is;
  /// raising WhitePoint.Y brightens it. Needs a device-context render target; others draw the
  /// image unchanged.
  /// </summary>
  public class ImageDisplay2 : ImageDisplay
  {
    private SharpDX.Direct2D1.Effects.Brightness _brightness;
    private DeviceContext _context;

    public bool EnhanceBrightness { get; set; }

    public PointF WhitePoint { get; set; } = new PointF(0, 0);

    public PointF BlackPoint { get; set; } = new PointF(1, 1);

    protected override void DrawBitmap(PaintContext e, Bitmap bitmap, SharpDX.RectangleF rect)
    {
      if (!EnhanceBrightness || !(e.RenderTarget is DeviceContext context) || bitmap.Size.Width <= 0 || bitmap.Size.Height <= 0)
      {
        base.DrawBitmap(e, bitmap, rect);
        return;
      }

      if (_brightness == null || _context != context)
      {
        _brightness?.Dispose();
        _brightness = new SharpDX.Direct2D1.Effects.Brightness(context);
        _context = context;
      }

      _brightness.SetInput(0, bitmap, true);
      _brightness.WhitePoint = new RawVector2(WhitePoint.X, WhitePoint.Y);
      _brightness.BlackPoint = new RawVector2(BlackPoint.X, BlackPoint.Y);

      // The effect draws the bitmap at its own size at the origin, so the transform scales it
      // into rect.
      var scale = Matrix3x2.Scaling(rect.Width / bitmap.Size.Width, rect.Height / bitmap.Size.Height);
      context.TransformAction(scale * Matrix3x2.Translation(rect.X, rect.Y) * context.Transform,
        () => context.DrawImage(_brightness, SharpDX.Direct2D1.InterpolationMode.NearestNeighbor));
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      _brightness?.Dispose();
      _brightness = null;
    }
  }
}
