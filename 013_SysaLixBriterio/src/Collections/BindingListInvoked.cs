/*
 * Raises a BindingList's ListChanged notifications through the SynchronizationContext that was
 * current on the constructing thread, so handlers such as UI bindings run on that context even
 * when another thread edits the list. Every override call goes through OnListChangedCore, and the
 * context can be replaced later.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace SysaLix.Briterio.Collections
{
    public class BindingListInvoked<T> : BindingList<T>
    {
        /// <summary>
        /// Null means events fire directly on whichever thread changed the list.
        /// </summary>
        private SynchronizationContext _synchronizationContext = null;

        public BindingListInvoked() : base()
        {
            _synchronizationContext = SynchronizationContext.Current;
        }

        public BindingListInvoked(IList<T> list) : base(list)
        {
            _synchronizationContext = SynchronizationContext.Current;
        }

        /// <summary>
        /// The sequence is copied into a new List so the base wraps a modifiable list.
        /// </summary>
        public BindingListInvoked(IEnumerable<T> list) : base(new List<T>(list))
        {
            _synchronizationContext = SynchronizationContext.Current;
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            OnListChangedCore(e);
        }

        private void OnListChangedCore(ListChangedEventArgs e)
        {
            if (_synchronizationContext == null)
            {
                base.OnListChanged(e);
            }
            else
            {
                // Send blocks the changing thread until the handlers finish on the context's
                // thread.
                _synchronizationContext.Send((arg =>
                {
                    base.OnListChanged((ListChangedEventArgs)arg);
                }), e);
            }
        }

        /// <summary>
        /// Passing null makes later events fire on the changing thread.
        /// </summary>
        public void SetSynchronizationContext(SynchronizationContext synchronizationContext)
        {
            _synchronizationContext = synchronizationContext;
        }
    }
}
