using System;
using System.Collections.Generic;

namespace SysaLix.Briterio.Patterns
{
    /// <summary>
    /// One object handed out by <see cref="ObjectPool2{T}.TryGet"/>.
    /// </summary>
    public readonly struct PoolItem<T>
    {
        public PoolItem(T obj) => Object = obj;

        public T Object { get; }
    }

    /// <summary>
    /// A pool of objects made up front by a factory (given the object's index). TryGet rents a free
    /// object and Return gives it back; when none is free, TryGet makes a new one only if the pool
    /// allows it, else it fails at once. Disposing the pool disposes the free objects; a rented
    /// object is the renter's to dispose. Thread-safe.
    /// </summary>
    public sealed class ObjectPool2<T> : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Stack<T> _free = new Stack<T>();
        private readonly Func<int, T> _factory;
        private readonly bool _allowCreateNew;
        private int _created;

        public ObjectPool2(int count, Func<int, T> factory, bool allowCreateNew)
        {
            _factory = factory;
            _allowCreateNew = allowCreateNew;
            for (; _created < count; _created++)
                _free.Push(factory(_created));
        }

        public int RentCount { get; private set; }

        public bool IsDisposed { get; private set; }

        public bool TryGet(out PoolItem<T> item)
        {
            lock (_lock)
            {
                item = default;
                if (IsDisposed) return false;
                if (_free.Count > 0)
                    item = new PoolItem<T>(_free.Pop());
                else if (_allowCreateNew)
                    item = new PoolItem<T>(_factory(_created++));
                else
                    return false;
                RentCount++;
                return true;
            }
        }

        public void Return(T obj)
        {
            lock (_lock)
            {
                RentCount--;
                if (!IsDisposed)
                {
                    _free.Push(obj);
                    return;
                }
            }
            (obj as IDisposable)?.Dispose();
        }

        public void Dispose()
        {
            T[] free;
            lock (_lock)
            {
                if (IsDisposed) return;
                IsDisposed = true;
                free = _free.ToArray();
                _free.Clear();
            }
            foreach (var obj in free)
                (obj as IDisposable)?.Dispose();
        }
    }
}
