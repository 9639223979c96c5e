/*
 * Adds an AddRange method to BindingList. By default it suppresses per-item notifications while
 * adding and then raises one reset, so bound views refresh once. When useResetBindings is false,
 * each Add raises its own ItemAdded event.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace TestTool
{
    internal class CustomBindingList<T> : BindingList<T>
    {
        public void AddRange(IEnumerable<T> items, bool useResetBindings = true)
        {
            if (!useResetBindings)
            {
                foreach (T item in items)
                {
                    Add(item);
                }

                return;
            }
            RaiseListChangedEvents = false;
            foreach (T item in items)
            {
                Add(item);
            }
            // Events must be turned back on before ResetBindings, or the reset notification would
            // be suppressed as well.
            RaiseListChangedEvents = true;
            ResetBindings();
        }
    }
}
