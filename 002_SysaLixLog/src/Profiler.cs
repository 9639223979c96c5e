using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SysaLix.Log
{
    /// <summary>
    /// This class can be use to profile the time cost when execute some codes blocks, see the example codes below:
    /// 
    ///     {
    ///         Profiler p = new Profiler();
    ///         //... codes you want to profile
    ///         p.Stop();
    ///         Console.WriteLine(p.GetElapsedTimeString());
    ///    }
    ///    
    /// </summary>
    public class Profiler
    {
        /// <summary>
        /// One named section; its start is taken at construction and it is closed by an explicit
        /// Stop or the first time its elapsed time is read.
        /// </summary>
        internal class ProfilerItem
        {
            public string Name;
            public DateTime StartTime;
            public DateTime StopTime;

            private bool _stopped;

            public long GetElapsedTime()
            {
                // Reading an open item stops it, so a later read returns the same value instead of
                // a growing one.
                if (!_stopped)
                {
                    Stop();
                }

                // Durations are rounded to whole milliseconds, e.g. 12.6 ms gives 13.
                return (long)Math.Round((StopTime - StartTime).TotalMilliseconds);
            }

            public ProfilerItem(string name)
            {
                Name = name;
                StartTime = DateTime.Now;
                _stopped = false;
            }

            public void Stop()
            {
                StopTime = DateTime.Now;
                _stopped = true;
            }
        }

        private readonly List<ProfilerItem> _items = new List<ProfilerItem>(); 

        public string Name { get; }

        private readonly DateTime _startTime;
        private DateTime _stopTime;
        private bool _stopped;

        public Profiler() : this(string.Empty)
        {
             
        }

        /// <summary>
        /// Initialize the new instance of Profiler class.
        /// </summary>
        /// <param name="name">the name of profiler item</param>
        public Profiler(string name)
        {
            Name = name;
            _startTime = DateTime.Now;
            _stopped = false;
        }

        /// <summary>
        /// Start to record
        /// </summary>
        public void Start()
        {
            Start(string.Empty);
        }

        /// <summary>
        /// Start to record
        /// </summary>
        /// <param name="name">the name of the profiler item</param>
        public void Start(string name)
        {
            // Starting a section closes the previous one, so sections run back to back and never
            // overlap.
            var item = _items.LastOrDefault();
            item?.Stop();

            _items.Add(new ProfilerItem(name));
        }

        /// <summary>
        /// Stop the profiler
        /// </summary>
        public void Stop()
        {
            // Only the last section is closed; earlier ones were already closed by Start.
            var item = _items.LastOrDefault();
            item?.Stop();

            _stopTime = DateTime.Now;
            _stopped = true;
        }

        /// <summary>
        /// Get the elapsed time of specified profiler item.
        /// </summary>
        /// <param name="name">Profiler item name</param>
        /// <returns>the time taken when executing code block</returns>
        public long GetElapsedTime(string name)
        {
            // The first item with the name wins when names repeat; a null item name here throws.
            var item = _items.FirstOrDefault(x => x.Name.Equals(name));
            if (item != null)
            {
                return item.GetElapsedTime();
            }

            // An unknown name gives 0, the same as a section that took under half a millisecond.
            return 0;
        }

        /// <summary>
        /// Get the elapsed time of specified profiler item by index.
        /// </summary>
        /// <param name="index">the position of the profiler item in the collection</param>
        /// <returns>the time taken when executing code block</returns>
        public long GetElapsedTime(int index)
        {
            if (index >= 0 && index < _items.Count)
            {
                var item = _items[index];
              
                return item?.GetElapsedTime() ?? 0;
            }

            return 0;
        }

        /// <summary>
        /// Get the total elapsed time of profiler instance.
        /// </summary>
        /// <returns>the time taken when executing code block</returns>
        public long GetTotalElapsedTime()
        {
            // The total runs from construction, not from the first Start, so time before it is
            // included.
            if (!_stopped)
            {
                Stop();
            }

            return (long)Math.Round((_stopTime - _startTime).TotalMilliseconds);
        }

        /// <summary>
        /// Get the elapsed time of profiler item.
        /// </summary>
        /// <param name="name">Profiler item name</param>
        /// <returns>string representation of the time taken when executing code block</returns>
        public string GetElapsedTimeString(string name)
        {
            var item = _items.FirstOrDefault(x => x.Name.Equals(name));
            if (item == null)
            {
                return "Profiler Item [" + name + "] not found";
            }

            return $"[{item.Name}]: {item.GetElapsedTime()} ms";
        }

        /// <summary>
        /// Get the elapsed time of profiler item by index.
        /// </summary>
        /// <param name="index">the position of the profiler item in the collection</param>
        /// <returns>string representation of the time taken when executing code block</returns>
        public string GetElapsedTimeString(int index)
        {
            if (index >= 0 && index < _items.Count)
            {
                var item = _items[index];
                return $"[{item.Name}]: {item.GetElapsedTime()} ms";
            }

            return string.Empty;
        }

        /// <summary>
        /// Get the total elapsed time of profiler instance.
        /// </summary>
        /// <returns>string representation of the time elapsed</returns>
        public string GetElapsedTimeString()
        {
            var time = GetTotalElapsedTime();

            // no items inside, just return the total elapsed time
            if (_items.Count == 0)
            {
                var name = Name;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return $"[{name}]: {time} ms";
                }

                return $"{time} ms";
            }

            // it only contains 1 item, just return the total elapsed time
            // with the profiler name or, if none is assigned, the item name
            if (_items.Count == 1)
            {
                var name = string.IsNullOrWhiteSpace(Name) ? _items[0].Name : Name;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return $"[{name}]: {time} ms";
                }

                return $"{time} ms";
            }

            // A nameless profiler is titled by its item count, e.g. "3 items".
            var title = string.IsNullOrWhiteSpace(Name) ? $"{_items.Count} items" : Name;

            var maxItemNameLength = _items.Select(x => x.Name.Length).Max();
            // Name must not be null here; the constructor accepts null, which would throw at this
            // point.
            maxItemNameLength = maxItemNameLength > Name.Length ? maxItemNameLength : Name.Length;
            // The column width is the digit count of the sum of item times, which is at least as
            // wide as any single time, e.g. 5, 40 and 120 ms sum to 165, so three characters.
            var maxElapsedTimeStringLength = _items.Sum(x => x.GetElapsedTime()).ToString().Length;

            var result = new StringBuilder();
            result.AppendLine();
            result.AppendLine("+ Profiler [" + title + "]");
            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                var itemName = new StringBuilder(string.IsNullOrWhiteSpace(item.Name) ? $"{i + 1}" : item.Name);
                // Padding uses the length of the item name, not of the index shown for a nameless
                // item, so such rows are padded to the full width before the index is added.
                for (var j = 0; j < maxItemNameLength - item.Name.Length; j++)
                {
                    itemName.Insert(0, " ");
                }

                var elapsedTimeString = item.GetElapsedTime().ToString();
                var elapsedTime = new StringBuilder(elapsedTimeString);
                for (var j = 0; j < maxElapsedTimeStringLength - elapsedTimeString.Length; j++)
                {
                    elapsedTime.Insert(0, " ");
                }

                var str = $"|- elapsed time\t\t[{itemName}]\t{elapsedTime} ms";
                result.AppendLine(str);
            }

            // The total can exceed the sum of the items, since it also counts time before the
            // first Start and after the last item stopped.
            result.AppendLine($"|- Total\t\t\t[{title}]\t{time} ms");
            return result.ToString();
        }
    }
}
