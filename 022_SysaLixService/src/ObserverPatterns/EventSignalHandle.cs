/*
 * Wraps a manual-reset event together with the state values it waits for. Wait blocks until Set or
 * the timeout, and Dispose raises Disposed so an owner can drop the handle. A nested completed
 * variant never blocks.
 */
using System;
using System.Threading;

namespace SysaLix.Service.ObserverPatterns
{
    internal sealed class EventSignalHandle<T> : IEventSignalHandle<T>
    {
        private readonly EventWaitHandle _handle;
        public T[] State { get; }
        public EventSignalHandle(T state)
        {
            State = new[] { state };
            // Manual reset keeps the event signalled after Set, so every waiter, including one
            // that arrives later, gets true.
            _handle = new ManualResetEvent(false);
        }
        
        public EventSignalHandle(T[] state)
        {
            State = state;
            _handle = new ManualResetEvent(false);
        }

        public bool Wait(int timeout)
        {
            // After Dispose, Wait returns false at once instead of touching the disposed event.
            if(IsDisposed)
                return false;
            return _handle.WaitOne(timeout);
        }
 
        public void Dispose()
        {
            // The flag is set before the event is disposed, and Disposed is raised last, once the
            // handle is fully shut down.
            IsDisposed = true;
            _handle?.Dispose();
            OnDisposed();
        }

        public bool IsDisposed { get; private set; }
        public void Set()
        {
            _handle.Set();
        }

        public event EventHandler<EventSignalHandle<T>> Disposed;

        private void OnDisposed()
        {
            Disposed?.Invoke(this, this);
        }

        internal sealed class CompletedEventSignalHandle : IEventSignalHandle<T>
        {
            public T[] State => Array.Empty<T>();
            public bool IsDisposed => false;
            public bool Wait(int timeout)
            {
                return true;
            }

            public void Set()
            {
            }

            public event EventHandler<EventSignalHandle<T>> Disposed;

            public void Dispose()
            {
            }
        }
        /// <summary>
        /// One shared instance per T. Its Wait returns true immediately, so a state already reached
        /// needs no event.
        /// </summary>
        public static readonly IEventSignalHandle<T> Completed = new CompletedEventSignalHandle();
    }
}
