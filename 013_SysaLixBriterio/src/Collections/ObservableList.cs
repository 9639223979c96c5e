/*
 * Declares an observable list interface and implements it over a List<T>. ListChanged is raised
 * after every change, with the index and the items involved. The event fires only after the inner
 * list has changed, so a handler sees the new state and an index that matches it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SysaLix.Briterio._;

namespace SysaLix.Briterio.Collections
{
    /// <summary>
    /// A list that tells its listeners of each change (see <see cref="ListEventArgs{TItem}"/>).
    /// </summary>
    public interface IObservableList<T> : IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// The new redeclarations resolve the Count and indexer ambiguity between IList&lt;T&gt;
        /// and IReadOnlyList&lt;T&gt;.
        /// </summary>
        new int Count { get; }

        new T this[int index] { get; set; }

        event EventHandler<ListEventArgs<T>> ListChanged;
    }

    /// <summary>
    /// A list that raises ListChanged after each Add, Insert, Remove, Replace and Clear, on
    /// the thread that made the change. It is not thread-safe by itself.
    /// </summary>
    public class ObservableList<T> : IObservableList<T>
    {
        private readonly List<T> _items = new List<T>();

        public event EventHandler<ListEventArgs<T>> ListChanged;

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => _items[index];
            set
            {
                // Replace reports both the new and the old item at the same index.
                var old = _items[index];
                _items[index] = value;
                OnListChanged(ListEventArgs<T>.CreateReplace(index, value, old));
            }
        }

        public void Add(T item)
        {
            _items.Add(item);
            // The index is the new last position: adding to a list of 3 items reports index 3.
            OnListChanged(ListEventArgs<T>.CreateAdd(_items.Count - 1, item));
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            OnListChanged(ListEventArgs<T>.CreateInsert(index, item));
        }

        public bool Remove(T item)
        {
            // Only the first equal item is removed, and an absent item raises no event.
            var index = _items.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            // An out-of-range index throws here, before the list or its listeners are touched.
            var old = _items[index];
            _items.RemoveAt(index);
            OnListChanged(ListEventArgs<T>.CreateRemove(index, old));
        }

        public void Clear()
        {
            _items.Clear();
            // Clear raises its event even when the list was already empty.
            OnListChanged(ListEventArgs<T>.CreateClear());
        }

        public bool Contains(T item) => _items.Contains(item);

        public int IndexOf(T item) => _items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected virtual void OnListChanged(ListEventArgs<T> e) => ListChanged?.Invoke(this, e);
    }
}
