namespace SysaLix.EasyCanvas.Style
{
  public enum FillType
  {
    /// <summary>
    /// Not filled.
    /// </summary>
    None,

    /// <summary>
    /// Filled with the style's colour.
    /// </summary>
    Color
  }
}
