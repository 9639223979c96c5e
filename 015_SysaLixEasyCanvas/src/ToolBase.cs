using System;
using System.Windows.Forms;

namespace SysaLix.EasyCanvas
{
  /// <summary>
  /// A tool the canvas hands its mouse and key events to while it is selected; each handler
  /// returns whether it used the event.
  /// </summary>
  public abstract class ToolBase : ICursor
  {
    private Cursor _cursor = Cursors.Default;

    public abstract string Name { get; }

    /// <summary>
    /// Set by the canvas's tool collection.
    /// </summary>
    public Canvas Canvas { get; set; }

    public Cursor Cursor
    {
      get => _cursor;
      set
      {
        if (_cursor == value) return;
        _cursor = value;
        CursorChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public event EventHandler CursorChanged;

    public abstract bool MouseDown(CanvasMouseEventArgs e);

    public abstract bool MouseUp(CanvasMouseEventArgs e);

    public abstract bool MouseMove(CanvasMouseEventArgs e);

    public abstract bool MouseWheel(CanvasMouseEventArgs e);

    public abstract bool KeyDown(KeyEventArgs e);

    public abstract bool KeyUp(KeyEventArgs e);
  }
}
