/*
 * Carries one list change to event handlers: the ListAction, its index, and the old, new or added
 * items. Instances come from static factory methods, each choosing which fields are filled, with
 * unused item fields left at default. A clear event reuses one cached instance with index -1 and
 * an empty NewItems list.
 */
using System.Collections.Generic;


namespace SysaLix.Briterio
{
    namespace @_
    {
        public class ListEventArgs<TItem> : System.EventArgs
        {
            /// <summary>
            /// The protected setter lets derived classes change the action after construction.
            /// </summary>
            public ListAction Action { get; protected set; }
            public int Index { get; }
            public TItem OldItem { get; }
            public TItem NewItem { get; }
            /// <summary>
            /// Of these factories, only AddRange and Clear fill NewItems; it stays publicly
            /// settable afterwards.
            /// </summary>
            public IReadOnlyList<TItem> NewItems { get; set; }

            protected ListEventArgs(ListAction action, int index, TItem newItem, TItem oldItem)
            {
                this.Action = action;
                this.Index = index;
                this.OldItem = oldItem;
                this.NewItem = newItem;
            }

            /// <summary>
            /// Leaves every property at its default so derived classes can build instances
            /// themselves.
            /// </summary>
            protected ListEventArgs()
            {

            }

            private ListEventArgs(ListAction action, int index, IReadOnlyList<TItem> itemsAdded)
            {
                this.Action = action;
                this.Index = index;
                this.NewItems = itemsAdded;
            }

            public static ListEventArgs<TItem> CreateAdd(int index, TItem itemAdded)
            {
                ListEventArgs<TItem> args = new ListEventArgs<TItem>(ListAction.Add, index, itemAdded, default);
                return args;
            }

            public static ListEventArgs<TItem> CreateAddRange(int index, IReadOnlyList<TItem> itemsAdded)
            {
                ListEventArgs<TItem> args = new ListEventArgs<TItem>(ListAction.AddRange, index, itemsAdded);
                return args;
            }

            public static ListEventArgs<TItem> CreateRemove(int index, TItem itemRemoved)
            {
                // The removed item goes in OldItem, while NewItem stays default.
                ListEventArgs<TItem> args = new ListEventArgs<TItem>(ListAction.Remove, index, default, itemRemoved);
                return args;
            }

            public static ListEventArgs<TItem> CreateInsert(int index, TItem itemInsert)
            {
                ListEventArgs<TItem> args = new ListEventArgs<TItem>(ListAction.Insert, index, itemInsert, default);
                return args;
            }

            public static ListEventArgs<TItem> CreateReplace(int index, TItem newItem, TItem oldItem)
            {
                ListEventArgs<TItem> args = new ListEventArgs<TItem>(ListAction.Replace, index, newItem, oldItem);
                return args;
            }

            /// <summary>
            /// There is one instance per TItem, returned by every CreateClear call, so changes to
            /// its NewItems are seen by all later callers.
            /// </summary>
            private static readonly ListEventArgs<TItem> Clear = new ListEventArgs<TItem>(ListAction.Clear, -1, new List<TItem>());

            public static ListEventArgs<TItem> CreateClear() => Clear;
        }
    }

}
