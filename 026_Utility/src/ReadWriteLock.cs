/*
 * Guards one shared object with a ReaderWriterLockSlim and hands it to callbacks only while the
 * lock is held. Readers may run together, while a writer runs alone. The Try variants give up
 * after a timeout and report this with false; the others block. Each action runs inside
 * try/finally, so the lock is released even if it throws. UnsafeGetItem returns the object without
 * taking any lock.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Utility
{
    [DebuggerDisplay("ReadWriteLock->{_item}")]
    internal class ReadWriteLock<TItem> : IDisposable where TItem : class
    {
        private readonly TItem _item;

        /// <summary>
        /// Uses the default no-recursion policy, so calling Read or Write again from inside an
        /// action on the same thread throws LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        // ReSharper disable once MemberCanBePrivate.Global
        public ReadWriteLock(TItem item) => _item = item;


        // ReSharper disable once MemberCanBePrivate.Global
        [DebuggerStepThrough]
        public bool TryRead(Action<TItem> action, TimeSpan timeout)
        {
            // On timeout the action is not run and no lock is held; a zero timeout makes one
            // immediate attempt.
            if (!_lock.TryEnterReadLock(timeout)) return false;

            try
            {
                action(_item);
                return true;
            }
            finally { _lock.ExitReadLock(); }
        }


        // ReSharper disable once MemberCanBePrivate.Global
        [DebuggerStepThrough]
        public bool TryWrite(Action<TItem> action, TimeSpan timeout)
        {
            if (!_lock.TryEnterWriteLock(timeout)) return false;

            try
            {
                action(_item);
                return true;
            }
            finally { _lock.ExitWriteLock(); }
        }


        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        [DebuggerStepThrough]
        public void Read(Action<TItem> action)
        {
            _lock.EnterReadLock();
            try { action(_item); }
            finally { _lock.ExitReadLock(); }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        [DebuggerStepThrough]
        public TOut Read<TOut>(Func<TItem, TOut> action)
        {
            _lock.EnterReadLock();
            try { return action(_item); }
            finally { _lock.ExitReadLock(); }
        }


        [DebuggerStepThrough]
        public void Write(Action<TItem> action)
        {
            // Blocks until all readers and any other writer have left.
            _lock.EnterWriteLock();
            try { action(_item); }
            finally { _lock.ExitWriteLock(); }
        }

        [DebuggerStepThrough]
        public TOut Write<TOut>(Func<TItem, TOut> action)
        {
            _lock.EnterWriteLock();
            try { return action(_item); }
            finally { _lock.ExitWriteLock(); }
        }


        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        public void Dispose() { _lock?.Dispose(); }

        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        public TItem UnsafeGetItem() => _item;
    }
}
