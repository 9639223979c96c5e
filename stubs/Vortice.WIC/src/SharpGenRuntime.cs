// Stand-in for the parts of SharpGen.Runtime that SysaLix.Imaging.Wic uses (part of the
// Vortice.WIC stand-in, see WicStandIn.cs). Plain managed objects, no COM.
using System;
using System.Collections.Generic;

namespace SharpGen.Runtime
{
    /// <summary>
    /// Base of the stand-in WIC objects. QueryInterface hands back the same object when it is of
    /// the asked type; Release and Dispose free what the object holds.
    /// </summary>
    public abstract class ComObject : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public T QueryInterface<T>() where T : ComObject
        {
            return this as T ?? throw new InvalidCastException($"{GetType().Name} does not implement {typeof(T).Name}");
        }

        public uint Release()
        {
            Dispose();
            return 0;
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            DisposeCore();
        }

        protected virtual void DisposeCore()
        {
        }
    }
}

namespace SharpGen.Runtime.Win32
{
    /// <summary>
    /// Named encoder options (a property bag).
    /// </summary>
    public class IPropertyBag2 : ComObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Set(string name, object value) => _values[name] = value;

        public bool TryGet(string name, out object value) => _values.TryGetValue(name, out value);
    }
}
