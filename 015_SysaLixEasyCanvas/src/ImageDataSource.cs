/*
 * Immutable description of raw pixel memory: the start pointer, the row stride and the size in
 * pixels. IsEmpty is fixed at construction and is true when width or height is below 1, for
 * example 0×480.
 */
using System;
using System.Drawing.Imaging;
using SysaLix.EasyCanvas.Overlays;

namespace SysaLix.EasyCanvas
{
  public struct ImageDataSource : IImageDataSource
  {
    public IntPtr Scan0 { get; }
    public int Stride { get; }

    public int Width { get; }

    public int Height { get; }

    public ImageDataSource(IntPtr scan0, int stride, int width, int height)
    {
      Scan0 = scan0;
      Stride = stride;
      Width = width;
      Height = height;
      IsEmpty = Width < 1 || Height < 1;
    }

    public bool IsEmpty { get; }
    
  }
}
