using System;

namespace Utility
{
    /// <summary>
    /// Shares one disposable object through counted references (ObjRef). Dispose marks the object
    /// for disposal; it is disposed at once when no reference is out, else when the last one is
    /// released. No new reference is handed out after Dispose.
    /// </summary>
    sealed class AutoDisposableObj<T> : IDisposable where T : class, IDisposable
    {
        private readonly T _obj;
        private readonly object _sync = new object();
        private int _refCount;
        private bool _disposeRequested;
        private bool _disposed;

        public AutoDisposableObj(T obj)
        {
            _obj = obj;
        }

        /// <summary>
        /// A counted reference, to be disposed after use; null once this holder is disposed.
        /// </summary>
        public ObjRef<T> GetObject()
        {
            lock (_sync)
            {
                if (_disposeRequested) return null;
                _refCount++;
                return new ObjRef<T>(_obj, this);
            }
        }

        /// <summary>
        /// The object without counting a reference.
        /// </summary>
        public T UnsafeGetObject() => _obj;

        internal void DecreaseRefCount()
        {
            lock (_sync)
            {
                _refCount--;
                if (!_disposeRequested || _refCount > 0 || _disposed) return;
                _disposed = true;
            }
            _obj.Dispose();
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposeRequested) return;
                _disposeRequested = true;
                if (_refCount > 0) return;
                _disposed = true;
            }
            _obj.Dispose();
        }
    }
}
