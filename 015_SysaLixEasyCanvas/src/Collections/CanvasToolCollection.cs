/*
 * Keeps a canvas's tools in adding order, handing each added tool the canvas before storing it and
 * announcing additions and removals through events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SysaLix.EasyCanvas.Collections
{
  /// <summary>
  /// The tools of a canvas; an added tool is given the canvas.
  /// </summary>
  public class CanvasToolCollection : IReadOnlyList<ToolBase>
  {
    private readonly Canvas _canvas;
    private readonly List<ToolBase> _tools = new List<ToolBase>();

    public CanvasToolCollection(Canvas canvas)
    {
      _canvas = canvas;
    }

    public ToolBase this[int index] => _tools[index];

    public int Count => _tools.Count;

    public event EventHandler<EventArgs<ToolBase>> CanvasToolAdded;

    public event EventHandler<EventArgs<ToolBase>> CanvasToolRemoved;

    public void Add(ToolBase tool)
    {
      // There is no duplicate check: adding one tool twice lists it twice and raises
      // CanvasToolAdded each time.
      tool.Canvas = _canvas;
      _tools.Add(tool);
      CanvasToolAdded?.Invoke(this, new EventArgs<ToolBase>(tool));
    }

    public bool Remove(ToolBase tool)
    {
      // Removing a tool not held returns false with no event; a removed tool keeps its Canvas.
      if (!_tools.Remove(tool)) return false;

      CanvasToolRemoved?.Invoke(this, new EventArgs<ToolBase>(tool));
      return true;
    }

    public IEnumerator<ToolBase> GetEnumerator() => _tools.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
