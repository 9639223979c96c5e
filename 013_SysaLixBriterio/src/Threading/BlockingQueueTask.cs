using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SysaLix.Briterio.Threading
{
    /// <summary>
    /// A queue worked off by a fixed number of threads. The action gets the worker's index, the item
    /// and the cancellation token. Built from a list, the queue holds that list and the workers end
    /// when it is done; else items are added while it runs, until it is cancelled.
    /// </summary>
    public class BlockingQueueTask<T> : IProgressView
    {
        private readonly BlockingCollection<T> _queue;
        private readonly Action<int, T, CancellationToken> _action;
        private readonly int _threadCount;
        private readonly bool _isBackground;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private CountdownEvent _running;
        private int _completed;

        /// <param name="boundedCapacity">the most items the queue holds; 0 for no limit</param>
        public BlockingQueueTask(Action<int, T, CancellationToken> action, int threadCount, int boundedCapacity,
            bool isBackground)
        {
            _queue = boundedCapacity > 0 ? new BlockingCollection<T>(boundedCapacity) : new BlockingCollection<T>();
            _action = action;
            _threadCount = Math.Max(threadCount, 1);
            _isBackground = isBackground;
        }

        public BlockingQueueTask(IEnumerable<T> items, Action<int, T, CancellationToken> action)
            : this(action, Environment.ProcessorCount, 0, true)
        {
            foreach (var item in items) _queue.Add(item);
            _queue.CompleteAdding();
            Total = _queue.Count;
        }

        public int QueueLength => _queue.Count;

        public bool CanAdd => !_queue.IsAddingCompleted && !_cancellation.IsCancellationRequested;

        public int Total { get; }

        public int Completed => _completed;

        public bool IsCompleted => _running != null && _running.IsSet;

        public void Start()
        {
            if (_running != null) return;
            _running = new CountdownEvent(_threadCount);
            for (var i = 0; i < _threadCount; i++)
            {
                var index = i;
                new Thread(() => Work(index)) { IsBackground = _isBackground, Name = "BlockingQueueTask " + index }.Start();
            }
        }

        private void Work(int index)
        {
            try
            {
                foreach (var item in _queue.GetConsumingEnumerable(_cancellation.Token))
                {
                    try
                    {
                        _action(index, item, _cancellation.Token);
                    }
                    catch (Exception) when (!_cancellation.IsCancellationRequested)
                    {
                        // One failed item does not stop the worker; the action reports its own failures.
                    }
                    Interlocked.Increment(ref _completed);
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                _running.Signal();
            }
        }

        public bool TryAdd(T item, int timeout)
        {
            try
            {
                return CanAdd && _queue.TryAdd(item, timeout, _cancellation.Token);
            }
            catch (Exception e) when (e is OperationCanceledException || e is InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the workers after the items they are on; the items still queued are dropped.
        /// </summary>
        public void Cancel()
        {
            _cancellation.Cancel();
        }

        public void Wait() => Wait(Timeout.Infinite);

        /// <summary>
        /// Waits for the workers to end; true when they have (a task never started has nothing to wait for).
        /// </summary>
        public bool Wait(int timeout) => _running == null || _running.Wait(timeout);
    }

    /// <summary>
    /// Progress of a running job, for a view to show.
    /// </summary>
    public interface IProgressView
    {
        int Total { get; }

        int Completed { get; }

        bool IsCompleted { get; }
    }
}
