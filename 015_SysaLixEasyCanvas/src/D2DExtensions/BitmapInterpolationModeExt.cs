namespace SysaLix.EasyCanvas.D2DExtensions
{
  public static class BitmapInterpolationModeExt
  {
    /// <summary>
    /// The Direct2D mode of the same name.
    /// </summary>
    public static SharpDX.Direct2D1.BitmapInterpolationMode ToD2D(this BitmapInterpolationMode mode)
    {
      return mode == BitmapInterpolationMode.NearestNeighbor
        ? SharpDX.Direct2D1.BitmapInterpolationMode.NearestNeighbor
        : SharpDX.Direct2D1.BitmapInterpolationMode.Linear;
    }

    /// <summary>
    /// Drawing a bitmap knows only nearest neighbour and linear; the finer modes draw linear.
    /// </summary>
    public static SharpDX.Direct2D1.BitmapInterpolationMode ToBitmapInterpolationMode(this SharpDX.Direct2D1.InterpolationMode mode)
    {
      return mode == SharpDX.Direct2D1.InterpolationMode.NearestNeighbor
        ? SharpDX.Direct2D1.BitmapInterpolationMode.NearestNeighbor
        : SharpDX.Direct2D1.BitmapInterpolationMode.Linear;
    }
  }
}
