/*
 * Holds a layer's objects, setting each added object's Layer to this layer and clearing it on
 * removal. An event is raised for each addition and each removal, including those done by Clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SysaLix.EasyCanvas.Collections
{
  /// <summary>
  /// The objects of a layer, bottom first.
  /// </summary>
  public class ObjectCollection : IReadOnlyList<RoiObject>
  {
    private readonly CanvasLayer _layer;
    private readonly List<RoiObject> _objects = new List<RoiObject>();

    public ObjectCollection(CanvasLayer layer)
    {
      _layer = layer;
    }

    public RoiObject this[int index] => _objects[index];

    public int Count => _objects.Count;

    public event EventHandler<ObjectEventArgs> ObjectAdded;

    /// <summary>
    /// On a canvas's layer, a removed object is disposed after this event.
    /// </summary>
    public event EventHandler<ObjectEventArgs> ObjectRemoved;

    public void Add(RoiObject obj)
    {
      obj.Layer = _layer;
      _objects.Add(obj);
      ObjectAdded?.Invoke(this, new ObjectEventArgs(obj));
    }

    public bool Remove(RoiObject obj)
    {
      // An object not held returns false and raises nothing.
      if (!_objects.Remove(obj)) return false;

      obj.Layer = null;
      ObjectRemoved?.Invoke(this, new ObjectEventArgs(obj));
      return true;
    }

    public void Clear()
    {
      // The list is copied and emptied first, so ObjectRemoved handlers see an empty collection
      // and may change it without breaking this loop; events go out bottom first.
      var objects = _objects.ToArray();
      _objects.Clear();
      foreach (var obj in objects)
      {
        obj.Layer = null;
        ObjectRemoved?.Invoke(this, new ObjectEventArgs(obj));
      }
    }

    public IEnumerator<RoiObject> GetEnumerator() => _objects.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
