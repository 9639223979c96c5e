/*
 * Holds a canvas's layers, giving each added layer the canvas and detaching it on removal.
 * Selection across the layers defines the active one, and adds and removes are announced by
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SysaLix.EasyCanvas.Collections
{
  /// <summary>
  /// The layers of a canvas, bottom first. The active layer is the selected one.
  /// </summary>
  public class LayerCollection : IReadOnlyList<CanvasLayer>
  {
    private readonly CanvasBase _canvas;
    private readonly List<CanvasLayer> _layers = new List<CanvasLayer>();

    public LayerCollection(CanvasBase canvas)
    {
      _canvas = canvas;
    }

    public CanvasLayer this[int index] => _layers[index];

    public int Count => _layers.Count;

    public CanvasLayer ActiveLayer
    {
      // The first selected layer, or null when none is selected.
      get => _layers.FirstOrDefault(d => d.Selected);
      set
      {
        foreach (var layer in _layers)
        {
          // Selects only value; setting null or a layer not in the list leaves every layer
          // unselected.
          layer.Selected = layer == value;
        }
      }
    }

    public event EventHandler<LayerEventArgs> LayerAdded;

    public event EventHandler<LayerEventArgs> LayerRemoved;

    public void Add(CanvasLayer layer)
    {
      layer.Canvas = _canvas;
      _layers.Add(layer);
      LayerAdded?.Invoke(this, new LayerEventArgs(layer));
    }

    public bool Remove(CanvasLayer layer)
    {
      if (!_layers.Remove(layer)) return false;

      // The layer is detached and unselected before LayerRemoved, so handlers see it already out
      // of the canvas.
      layer.Canvas = null;
      layer.Selected = false;
      LayerRemoved?.Invoke(this, new LayerEventArgs(layer));
      return true;
    }

    public IEnumerator<CanvasLayer> GetEnumerator() => _layers.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
