/*
 * A disposable source with a current value and a call that waits for it to be signalled.
 */
using System;

namespace SysaLix.Service.ObserverPatterns
{
    public interface IObserverSource<out T>: IDisposable
    {
        T Source { get; }
        bool WaitOne();
    }
}
