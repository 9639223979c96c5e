namespace SysaLix.EasyCanvas.Style
{
  public enum LineStyle
  {
    None,
    Solid,
    Dash,
    Dot,
    DashDot,
    /// <summary>
    /// Dashes from StrokeLineStyle.DashData.
    /// </summary>
    Custom
  }
}
