/*
 * Carries one scale change as its value before and after, so a handler can compare them.
 */
using System;

namespace SysaLix.EasyCanvas
{
  public class ScaleChangedEventArgs : EventArgs
  {
    public ScaleChangedEventArgs(float oldValue, float newValue)
    {
      OldValue = oldValue;
      NewValue = newValue;
    }

    public float OldValue { get; }

    public float NewValue { get; }
  }
}
