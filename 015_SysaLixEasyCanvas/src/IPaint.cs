namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// Anything the canvas draws: background and overlay painters, tools, images.
  /// </summary>
  public interface IPaint
  {
    void Paint(PaintContext e);
  }
}
