/*
 * BindingList whose Add and Remove go through a SynchronizationContext: with a context they are
 * posted and run later on it, without one they run at once on the calling thread. Because Post is
 * asynchronous, an added item may not be in the list yet when Add returns.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace DaldeZo.Core
{
    /// <summary>
    /// 线程安全的BindingList
    /// </summary>
    public class ThreadSafeBindingList<T> : BindingList<T>
    {
        public SynchronizationContext SynchronizationContext { get; }

        public ThreadSafeBindingList(SynchronizationContext context) => SynchronizationContext = context;

        private void Execute(Action action, object? state = null)
        {
            if (SynchronizationContext == null)
                action();
            else
                SynchronizationContext.Post(_ => action(), state);
        }

        /// <summary>
        /// These methods hide rather than override the base ones, so calls through a
        /// BindingList&lt;T&gt; or interface reference bypass the context.
        /// </summary>
        public new void Add(T item)
        {
            this.Execute(() => base.Add(item));
        }

        public new void Remove(T item)
        {
            this.Execute(() => base.Remove(item));
        }
    }
}
