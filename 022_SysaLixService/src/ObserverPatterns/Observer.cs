/*
 * Runs a background loop that releases waiters once an observed source reaches a wanted value.
 * Each pass sets every registered handle whose states contain the source's current value, then
 * blocks in the source's WaitOne. Passes repeat until Stop or Dispose cancels the token. Observe
 * either returns an already completed handle or registers a new one. A handle leaves the list when
 * it is disposed or cancelled, and the loop, Observe, Cancel and disposal all lock the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SysaLix.Service.ObserverPatterns
{
    internal sealed class Observer<T> : IDisposable
    {
        private Task _task;
        private CancellationTokenSource _cts;

        private readonly List<IEventSignalHandle<T>> _handles;
        private readonly IObserverSource<T> _source;
        public bool IsRunning { get; private set; } = false;
        public Observer(IObserverSource<T> source)
        {
            _source = source;
            _handles = new List<IEventSignalHandle<T>>();
        }
        public void Start()
        {
            // A second Start while the loop still runs is ignored; once the loop has finished, a
            // new loop with a new token source starts.
            if (_task?.IsCompleted == false)
                return;
            _cts = new CancellationTokenSource();
            _task = Task.Factory.StartNew(() =>
            {
                IsRunning = true;
                while (!_cts.IsCancellationRequested)
                {
                    lock (_handles)
                    {
                        // Handles stay registered after being set. With manual-reset events, a
                        // repeated Set on later passes changes nothing.
                        foreach (var handle in _handles.Where(handle => handle.State.Any(d => d.Equals(_source.Source))))
                        {
                            try
                            {
                                handle.Set();
                            }
                            catch (ObjectDisposedException)
                            {
                                // Disposed by its owner; Disposed removes it from _handles.
                            }
                        }
                    }
                    // The result is ignored: after a timeout the loop just re-checks, which also
                    // catches a value reached between an Observe check and its registration.
                    // Cancellation is seen only after this returns.
                    _source.WaitOne();
                }
                _cts.Dispose();
                _cts = null;
                IsRunning = false;
            }, TaskCreationOptions.LongRunning);
        }

        public void Stop()
        {
            _cts?.Cancel();
            _task.Wait();
        }

        /// <summary>
        /// Returns the shared completed handle if the source already holds state; otherwise it
        /// registers a handle. Example: with Source at Running, Observe(Stopped) is set on the
        /// first pass that sees Stopped. A null reference-type state throws.
        /// </summary>
        public  IEventSignalHandle<T> Observe(T state)
        {
            if (state.Equals(_source.Source))
            {
                return EventSignalHandle<T>.Completed;
            }
            if (state.Equals(_source.Source))
            {
                return EventSignalHandle<T>.Completed;
            }
            var handle = new EventSignalHandle<T>(state);
            lock (_handles)
            {
                _handles.Add(handle);
            }
            handle.Disposed += HandleOnDisposed;
            return handle;
        }
        /// <summary>
        /// The handle is set when the source matches any element; Observe(new[]{Stopped, Error})
        /// completes on either value.
        /// </summary>
        public  IEventSignalHandle<T> Observe(T[] state)
        {
            if (state.Any(d => d.Equals(_source.Source)))
            {
                return EventSignalHandle<T>.Completed;
            }
            if (state.Any(d => d.Equals(_source.Source)))
            {
                return EventSignalHandle<T>.Completed;
            }
            var handle = new EventSignalHandle<T>(state);
            lock (_handles)
            {
                _handles.Add(handle);
            }
            handle.Disposed += HandleOnDisposed;
            return handle;
        }

        private void HandleOnDisposed(object sender,EventSignalHandle<T> e)
        {
            lock (_handles)
            {
                _handles.Remove(e);
            }
        }

        /// <summary>
        /// Removes the handle without disposing or setting it, so its waiters only return false at
        /// their timeout.
        /// </summary>
        public void Cancel(EventSignalHandle<T> handle)
        {
            lock (_handles)
            {
                _handles.Remove(handle);
            }
        }
        public void Dispose()
        {
            _cts?.Cancel();
            _task?.Wait();
            // Iterates a snapshot because each Dispose raises Disposed, whose handler removes the
            // handle from _handles.
            foreach (var handle in _handles.ToArray())
            {
                handle.Dispose();
            }
            _source?.Dispose();
            _task?.Dispose();
            _cts?.Dispose();
        }
    }
}
