using System.ComponentModel;
using System.Windows.Forms;

namespace SysaLix.EasyCanvas.WindowsForms
{
  /// <summary>
  /// A control that hosts a Canvas: it pans with the right mouse button (the canvas's PanTool is
  /// selected), zooms with the mouse wheel by the steps of ScaleLevel, can redraw while the mouse
  /// moves, and knows a few keys (+ and - zoom, Home fits the content).
  /// </summary>
  public class CanvasPanel : Control
  {
    public CanvasPanel()
    {
      Canvas = new Canvas(this);
      Canvas.SelectTool("PanTool");
      Canvas.MouseWheel += CanvasOnMouseWheel;
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Canvas Canvas { get; }

    public bool ChangeScaleOnMouseWheel { get; set; } = true;

    public bool InvalidateOnMouseMoving { get; set; } = true;

    public bool EnableShortcutKeys { get; set; }

    public IScaleLevel ScaleLevel { get; set; } = new DefaultScaleLevel();

    private void CanvasOnMouseWheel(object sender, CanvasMouseEventArgs e)
    {
      if (!ChangeScaleOnMouseWheel || ScaleLevel == null || e.Delta == 0) return;

      var scale = e.Delta > 0 ? ScaleLevel.ZoomIn(Canvas.Scale) : ScaleLevel.ZoomOut(Canvas.Scale);
      // SetScale keeps the point under the mouse in place and redraws.
      Canvas.SetScale(scale, e.Location);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (InvalidateOnMouseMoving) Canvas.Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (InvalidateOnMouseMoving) Canvas.Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      // The canvas handles the move first (it listens to the MouseMove event raised here).
      base.OnMouseMove(e);
      if (InvalidateOnMouseMoving) Canvas.Invalidate();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      if (!EnableShortcutKeys || e.Handled || ScaleLevel == null) return;

      switch (e.KeyCode)
      {
        case Keys.Add:
        case Keys.Oemplus:
          Canvas.SetScale(ScaleLevel.ZoomIn(Canvas.Scale));
          break;
        case Keys.Subtract:
        case Keys.OemMinus:
          Canvas.SetScale(ScaleLevel.ZoomOut(Canvas.Scale));
          break;
        case Keys.Home:
          Canvas.FitView();
          break;
      }
    }

    protected override bool IsInputKey(Keys keyData)
    {
      // Arrow keys reach the canvas's tools instead of moving the focus.
      switch (keyData & Keys.KeyCode)
      {
        case Keys.Left:
        case Keys.Right:
        case Keys.Up:
        case Keys.Down:
          return true;
      }

      return base.IsInputKey(keyData);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Canvas.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
