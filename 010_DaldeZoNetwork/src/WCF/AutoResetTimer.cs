/*
 * Raises Elapsed on a background task each time the interval passes without a call to Reset, so
 * calling Reset pushes the next tick back by a full interval. The worker polls every 100 ms and
 * compares Environment.TickCount with the last tick or reset stored in _last. Stop and Dispose
 * cancel its token, which ends the loop at its next check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DaldeZo.Network.WCF
{
    /// <summary>
    ///     自动重置计时器
    /// </summary>
    internal sealed class AutoResetTimer : IDisposable
    {
        private CancellationTokenSource _cts;
        private int _last;
        /// <summary>
        /// Interval in milliseconds, 5000 unless set through a constructor or Start(int).
        /// </summary>
        private int _interval = 5000;
        private Task _task = Task.CompletedTask;

        public AutoResetTimer()
        {
        }

        public AutoResetTimer(int interval) => _interval = interval;

        /// <summary>
        ///     开始计时器
        /// </summary>
        public void Start(int interval)
        {
            _interval = interval;
            Start();
        }

        /// <summary>
        ///     开始计时器
        /// </summary>
        public void Start()
        {
            // A new worker starts only when none is running or the running one has been asked to
            // stop; on the first call the completed task short-circuits the check before _cts is
            // read.
            if (!_task.IsCompleted && !_cts.IsCancellationRequested) return;
            _cts?.Dispose();
            var cts = new CancellationTokenSource();
            _cts = cts;
            _task = Task.Run(() => WorkerThread(cts));
        }

        /// <summary>
        ///     停止计时器
        /// </summary>
        public void Stop()
        {
            _cts?.Cancel();
        }

        /// <summary>
        ///     计时器重置
        /// </summary>
        public void Reset()
        {
            _last = Environment.TickCount;
        }

        private void WorkerThread(CancellationTokenSource cts)
        {
            _last = Environment.TickCount;
            while (!cts.IsCancellationRequested)
            {
                // Elapsed time is a difference of tick counts, which stays correct when TickCount
                // wraps around under unchecked arithmetic.
                if (Environment.TickCount - _last < _interval)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    _last = Environment.TickCount;
                    try
                    {
                        // Handler exceptions are swallowed so the timer keeps ticking.
                        Elapsed?.Invoke(this, EventArgs.Empty);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void Dispose()
        {
            _cts?.Cancel();
        }

        public event EventHandler Elapsed;
    }
}
