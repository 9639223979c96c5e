/*
 * Polls a condition until it is true (returns true) or the token is canceled (returns false).
 * WaitAsync runs the same loop on a pool thread, and WaitOne polls a wait handle in 50 ms slices.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SysaLix.Briterio.Threading
{
    public static class WaitHelper
    {
        public static async Task<bool> WaitAsync(Func<bool> condition, CancellationToken token, int iterationTimeout = 50)
        {
            return await Task.Run(() => Wait(condition, token, iterationTimeout));
        }
        public static bool Wait(Func<bool> condition, CancellationToken token, int iterationTimeout = 50)
        {
            // An already-canceled token returns false without calling the condition.
            while (!token.IsCancellationRequested)
            {
                if (condition())
                    return true;

                // A value of 0 or less polls without sleeping, for conditions that block on their
                // own.
                if (iterationTimeout > 0)
                    Thread.Sleep(iterationTimeout);
            }

            return false;
        }

        public static bool WaitOne(this WaitHandle waitHandle, CancellationToken token) => Wait(() => waitHandle.WaitOne(50), token, iterationTimeout: 0);
    }
}
