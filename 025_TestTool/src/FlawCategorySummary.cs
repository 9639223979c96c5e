/*
 * Keeps per-type and per-category counts of the FlawItem entries in a bound BindingList and raises
 * ValueChanged after each update. The counters are seeded from FlawTypeHelper's keys, and unseeded
 * keys are never inserted, so GetCount throws for any key missing there. Bind detaches from the
 * previous list, zeroes the counts and subscribes to the new one, but it does not count items
 * already in the list. After binding, list events drive the counts: an added item is counted, and
 * a reset or deletion recounts the whole list.
 */
using DaldeZo.Common;
using DaldeZo.Common.Dto;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace TestTool
{
    internal sealed class FlawCategorySummary
    {
        private BindingList<FlawItem> _source;
        private readonly ConcurrentDictionary<FlawType, int> _typeCounts = new ConcurrentDictionary<FlawType, int>();
        private readonly ConcurrentDictionary<FlawCategory, int> _categoryCounts = new ConcurrentDictionary<FlawCategory, int>();

        public FlawCategorySummary()
        {
            // Seeding every known key with 0 lets Add and Remove update counts through TryGetValue
            // and skip unknown types instead of inserting them.
            foreach (var flawType in FlawTypeHelper.FlawTypes.Keys)
            {
                _typeCounts.TryAdd(flawType, 0);
            }

            foreach (var flawCategory in FlawTypeHelper.Category.Keys)
            {
                _categoryCounts.TryAdd(flawCategory, 0);
            }
        }

        public int GetCount(FlawType flawType) => _typeCounts[flawType];

        public int GetCount(FlawCategory flawCategory) => _categoryCounts[flawCategory];

        public void Bind(BindingList<FlawItem> flawItems)
        {
            // Unsubscribing first stops an old list from continuing to change these counts.
            if (_source != null)
                _source.ListChanged -= FlawItems_ListChanged;
            Clear();
            _source = flawItems;
            if (_source != null)
                _source.ListChanged += FlawItems_ListChanged;
        }

        private void FlawItems_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.Reset:
                    Clear();
                    foreach (var item in _source)
                        Add(item);
                    OnValueChanged();
                    break;
                case ListChangedType.ItemAdded:
                    Add(_source[e.NewIndex]);
                    OnValueChanged();
                    break;
                // A deletion triggers a full recount because the deleted item is already gone from
                // the list and cannot be passed to Remove.
                case ListChangedType.ItemDeleted:
                    Clear();
                    foreach (var item in _source)
                        Add(item);
                    OnValueChanged();
                    break;
                // ItemChanged and other event kinds are ignored, so changing an item's FlawType in
                // place is not reflected until the next reset or deletion.
                default:
                    break;
            }
        }

        public void Clear()
        {
            // ConcurrentDictionary.Keys returns a snapshot, so writing values inside this loop
            // does not disturb the iteration.
            foreach (var key in _typeCounts.Keys)
            {
                _typeCounts[key] = 0;
            }
            foreach (var key in _categoryCounts.Keys)
            {
                _categoryCounts[key] = 0;
            }
        }

        public void Add(FlawItem flawItem)
        {
            if (_typeCounts.TryGetValue(flawItem.FlawType, out var count))
                _typeCounts[flawItem.FlawType] = count + 1;
            // The category is resolved independently of the type lookup, so an item with an
            // unseeded type can still raise a seeded category's count.
            var category = FlawTypeHelper.GetCategory(flawItem.FlawType);
            if (_categoryCounts.TryGetValue(category, out var count2))
                _categoryCounts[category] = count2 + 1;
        }
        /// <summary>
        /// The list handler never calls this method, and nothing stops a count from dropping below
        /// zero.
        /// </summary>
        public void Remove(FlawItem flawItem)
        {
            if (_typeCounts.TryGetValue(flawItem.FlawType, out var count))
                _typeCounts[flawItem.FlawType] = count - 1;
            var category = FlawTypeHelper.GetCategory(flawItem.FlawType);
            if (_categoryCounts.TryGetValue(category, out var count2))
                _categoryCounts[category] = count2 - 1;
        }

        public event EventHandler ValueChanged;
        private void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
