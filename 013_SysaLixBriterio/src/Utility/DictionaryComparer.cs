/*
 * Compares two dictionaries by key and lists the pairs that exist on only one side, wrapped in a
 * DictionaryChanges result.
 */
using System.Collections.Generic;

namespace SysaLix.Briterio.Utility
{
    public class DictionaryChanges<TKey, TValue>
    {
        /// <summary>
        /// HasChange is computed once here from the two counts, so both lists must be non-null and
        /// should not be changed afterwards.
        /// </summary>
        public DictionaryChanges(IReadOnlyList<KeyValuePair<TKey, TValue>> itemsAdded,
            IReadOnlyList<KeyValuePair<TKey, TValue>> itemsRemoved)
        {
            this.ItemsAdded = itemsAdded;
            this.ItemsRemoved = itemsRemoved;
            this.HasChange = this.ItemsAdded.Count > 0 || this.ItemsRemoved.Count > 0;
        }

        public IReadOnlyList<KeyValuePair<TKey, TValue>> ItemsAdded { get; }
        public IReadOnlyList<KeyValuePair<TKey, TValue>> ItemsRemoved { get; }
        public bool HasChange { get; }
    }
    public static class DictionaryComparer
    {
        /// <summary>
        /// Values are never compared, so a key in both dictionaries with a different value shows up
        /// in neither list. Added pairs carry values from 'to', removed pairs from 'from', in each
        /// dictionary's key order.
        /// </summary>
        public static DictionaryChanges<TKey, TValue> Compare<TKey, TValue>(this IDictionary<TKey, TValue> from, IDictionary<TKey, TValue> to)
        {
            List<KeyValuePair<TKey, TValue>> itemsAdded = new List<KeyValuePair<TKey, TValue>>();
            List<KeyValuePair<TKey, TValue>> itemsRemoved = new List<KeyValuePair<TKey, TValue>>();

            foreach (var key in to.Keys)
            {
                if (!from.ContainsKey(key))
                    itemsAdded.Add(new KeyValuePair<TKey, TValue>(key, to[key]));
            }

            foreach (var key in from.Keys)
            {
                if (!to.ContainsKey(key))
                    itemsRemoved.Add(new KeyValuePair<TKey, TValue>(key, from[key]));
            }

            return new DictionaryChanges<TKey, TValue>(itemsAdded, itemsRemoved);
        }
    }
}
