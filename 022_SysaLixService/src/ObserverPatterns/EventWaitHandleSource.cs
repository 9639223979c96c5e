/*
 * Adapts a wait handle into an observer source. WaitOne waits up to Timeout milliseconds, 500 by
 * default, and on a signal refreshes Source from the value function.
 */
using System;
using System.Threading;

namespace SysaLix.Service.ObserverPatterns
{
    internal sealed class EventWaitHandleSource<T>: IObserverSource<T>
    {
        private readonly EventWaitHandle _event;
        public Func<T> ObserverSourceFunc { get;  }
        public T Source { get; private set; }
        public int Timeout { get; set; } = 500;
        public EventWaitHandleSource(EventWaitHandle source, Func<T> valueFunc)
        {
            _event = new AutoResetEvent(false);
            ObserverSourceFunc = valueFunc;
            _event = source;
        }

        public bool WaitOne()
        {
            // On timeout Source keeps its last value, which is default(T) before the first signal.
            if (!_event.WaitOne(Timeout))
                return false ;
            Source = ObserverSourceFunc.Invoke();
            return true;
        }
        public void Dispose()
        {
            // Disposes the handle passed to the constructor, so callers must not use it
            // afterwards.
            _event?.Dispose();
        }
    }
}
