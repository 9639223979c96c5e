/*
 * Contract for a disposable handle that is set when one of its state values is reached and can be
 * waited on.
 */
using System;

namespace SysaLix.Service.ObserverPatterns
{
    internal interface IEventSignalHandle<T>:IDisposable
    {
        T[] State { get; }
        bool IsDisposed { get; }
        bool Wait(int timeout);
        void Set();
        event EventHandler<EventSignalHandle<T>> Disposed;
    }
}
