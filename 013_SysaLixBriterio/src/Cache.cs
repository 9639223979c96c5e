/*
 * Keeps key-value pairs in a dictionary of linked-list nodes, with the list ordered from most to
 * least recently used, so lookup, touch and eviction need no search. One lock on the dictionary
 * guards both structures. Methods that drop items collect them under the lock and raise
 * ItemRemoved only after leaving it, so handlers may call back into the cache.
 */
using System;
using System.Collections.Generic;

namespace SysaLix.Briterio
{
    /// <summary>
    /// A thread-safe cache of at most MaxCount items: adding past it removes the least recently used
    /// items. Every item that leaves the cache, pushed out or removed, is handed to ItemRemoved.
    /// </summary>
    public class Cache<TKey, TValue>
    {
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _items =
            new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _usage = new LinkedList<KeyValuePair<TKey, TValue>>();
        private int _maxCount;

        public Cache(int maxCount)
        {
            _maxCount = maxCount;
        }

        public int MaxCount
        {
            get => _maxCount;
            set
            {
                List<TValue> removed;
                lock (_items)
                {
                    _maxCount = value;
                    removed = Trim();
                }
                // Lowering MaxCount evicts at once; raising it removes nothing.
                removed.ForEach(OnItemRemoved);
            }
        }

        /// <summary>
        /// A hit moves the node to the front, so reading an item protects it from the next trim.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_items)
            {
                if (_items.TryGetValue(key, out var node))
                {
                    _usage.Remove(node);
                    _usage.AddFirst(node);
                    value = node.Value.Value;
                    return true;
                }
            }
            value = default;
            return false;
        }

        /// <summary>
        /// Adds the item unless its key is already there.
        /// </summary>
        public bool TryAdd(TKey key, TValue value)
        {
            List<TValue> removed;
            lock (_items)
            {
                // An existing key keeps its value and its place in the usage order, and the
                // rejected value is not handed to ItemRemoved.
                if (_items.ContainsKey(key)) return false;
                _items.Add(key, _usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value)));
                removed = Trim();
            }
            removed.ForEach(OnItemRemoved);
            return true;
        }

        public bool Remove(TKey key)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            lock (_items)
            {
                if (!_items.TryGetValue(key, out node)) return false;
                _items.Remove(key);
                _usage.Remove(node);
            }
            OnItemRemoved(node.Value.Value);
            return true;
        }

        private List<TValue> Trim()
        {
            var removed = new List<TValue>();
            // A negative MaxCount trims like zero. Example: with MaxCount 2, add a, add b, read a,
            // then add c; b is now last and is removed.
            while (_usage.Count > Math.Max(_maxCount, 0))
            {
                var last = _usage.Last;
                _usage.RemoveLast();
                _items.Remove(last.Value.Key);
                removed.Add(last.Value.Value);
            }
            return removed;
        }

        private void OnItemRemoved(TValue value) => ItemRemoved?.Invoke(this, value);

        public event EventHandler<TValue> ItemRemoved;
    }
}
