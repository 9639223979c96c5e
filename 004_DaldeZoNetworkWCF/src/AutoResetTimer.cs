/*
 * Raises Elapsed again and again on a background task each time a set interval has passed since
 * the last firing or the last Reset call. Start launches a worker that polls Environment.TickCount
 * every 100 ms. Stop and Dispose cancel that worker, and Reset pushes the next firing back by a
 * full interval.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DaldeZo.Network.WCF
{
    internal sealed class AutoResetTimer : IDisposable
    {
        #region Field
        private CancellationTokenSource _cts;
        private int _last;
        private int _interval = 5000;
        private Task _task = Task.CompletedTask;

        #endregion

        #region Public Method
        public AutoResetTimer()
        {
        }

        public AutoResetTimer(int interval)
        {
            _interval = interval;
        }

        public void Start(int interval)
        {
            _interval = interval;
            Start();
        }

        public void Start()
        {
            // On the first call _task is already completed, so the null _cts is never read. A
            // worker that Stop has only cancelled still lets a new one start here.
            if (!_task.IsCompleted && !_cts.IsCancellationRequested) return;
            _cts?.Dispose();
            var cts = new CancellationTokenSource();
            _cts = cts;
            // Each worker gets its own token source, so a worker cancelled earlier still ends
            // after _cts is replaced.
            _task = Task.Run(() => WorkerThread(cts));
        }

        public void Stop()
        {
            _cts?.Cancel();
        }

        public void Reset()
        {
            _last = Environment.TickCount;
        }

        public event EventHandler Elapsed;

        #endregion

        #region Private Method

        private void WorkerThread(CancellationTokenSource cts)
        {
            _last = Environment.TickCount;

            while (!cts.IsCancellationRequested)
            {
                // The subtraction stays correct when TickCount wraps past int.MaxValue, because
                // int arithmetic is unchecked by default. With an interval of zero or less, the
                // handler fires on every pass without sleeping.
                if (Environment.TickCount - _last < _interval)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    _last = Environment.TickCount;
                    try
                    {
                        // Handlers run on the worker thread. Their exceptions are swallowed so
                        // that one failing subscriber does not end the loop.
                        Elapsed?.Invoke(this, EventArgs.Empty);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        #endregion

        public void Dispose()
        {
            _cts?.Cancel();
        }
    }
}
