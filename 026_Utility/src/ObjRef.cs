/*
 * A counted handle to a shared disposable object owned by an AutoDisposableObj root. Releasing the
 * handle decrements the root's count once, and after that Object throws ObjectDisposedException.
 */
using System;

namespace Utility
{
    sealed class ObjRef<T> : IDisposable  where T : class, IDisposable
    {
        private readonly T _obj;
        private readonly AutoDisposableObj<T> _root;
        
        private bool _disposed = false;

        internal ObjRef(T obj, AutoDisposableObj<T> root)
        {
            _obj = obj;
            _root = root;
        }

        public bool IsDisposed => _disposed;

        public T Object
        {
            get
            {
                if (_disposed) throw new ObjectDisposedException("Object");
                return _obj;
            }
        }

        public void Release()
        {
            if (_disposed) return;
            // The flag is checked again while holding a lock on the shared object, so two
            // concurrent releases cannot both decrement the count.
            lock (_obj)
            {
                if (_disposed) return;
                _root.DecreaseRefCount();
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Release();
        }
    }
}
