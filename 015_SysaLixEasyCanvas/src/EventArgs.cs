/*
 * Generic event arguments that carry one read-only value set at construction.
 */
using System;

namespace SysaLix.EasyCanvas
{
  public class EventArgs<T> : EventArgs
  {
    public EventArgs(T data)
    {
      Data = data;
    }

    public T Data { get; }
  }
}
