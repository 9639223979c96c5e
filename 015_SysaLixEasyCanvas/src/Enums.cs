namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// Where a new scale is applied: Default keeps the offset, CenterView keeps the control centre.
  /// </summary>
  public enum PositionType
  {
    Default,
    CenterView
  }

  /// <summary>
  /// Whether a new background image fits the view: never, always or only the first image.
  /// </summary>
  public enum FitViewPort
  {
    No,
    Yes,
    FirstOnly
  }

  /// <summary>
  /// Which point of an image its location names.
  /// </summary>
  public enum BasePointType
  {
    Center,
    TopLeft
  }

  /// <summary>
  /// How a point hits an object: inside its geometry, or on its outline.
  /// </summary>
  public enum Method
  {
    Fill,
    Stroke
  }
}
