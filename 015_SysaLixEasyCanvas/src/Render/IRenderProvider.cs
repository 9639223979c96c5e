using System;
using SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas.Render
{
  /// <summary>
  /// Where a canvas draws: a render target bound to a window (or to memory).
  /// </summary>
  public interface IRenderProvider : IDisposable
  {
    RenderTarget RenderTarget { get; }

    int MaximumBitmapSize { get; }

    bool IsReady { get; }

    void Present();

    void Bind(IntPtr hwnd);

    void Unbind();

    void Resize(int width, int height);
  }
}
