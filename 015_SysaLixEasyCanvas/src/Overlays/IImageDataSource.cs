using System;

namespace SysaLix.EasyCanvas.Overlays
{
  /// <summary>
  /// 32-bit BGRA pixels in memory, Stride bytes per row.
  /// </summary>
  public interface IImageDataSource
  {
    IntPtr Scan0 { get; }

    int Stride { get; }

    int Width { get; }

    int Height { get; }
  }
}
