// Stand-in for the SharpDX.Direct2D1 package: Direct2D and WIC are Windows renderers, so this
// assembly of the same name gives the canvas the Direct2D and WIC types and members it calls and
// does their work with System.Drawing (GDI+, libgdiplus). SharpDX, SharpDX.DXGI, SharpDX.Direct3D11
// and SharpDX.Mathematics stay the real packages. Objects of this stand-in have no native COM
// object behind them: their NativePointer is only an identity.
using System;
using System.Threading;

namespace SharpDX.Direct2D1
{
    internal static class Identity
    {
        private static long _last = 0x10000;

        /// <summary>
        /// A distinct value for NativePointer, so objects can still be told apart by it.
        /// </summary>
        internal static IntPtr Next() => new IntPtr(Interlocked.Add(ref _last, 16));
    }

    /// <summary>
    /// Base of the Direct2D objects: it remembers the factory that made it.
    /// </summary>
    public class Resource : ComObject
    {
        internal Resource(Factory factory)
        {
            NativePointer = Identity.Next();
            Factory = factory;
        }

        public Resource(IntPtr nativePtr) : base(nativePtr)
        {
        }

        public Factory Factory { get; }

        /// <summary>
        /// Frees what the object holds; there is no native object to release.
        /// </summary>
        protected virtual void DisposeCore()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeCore();
            }

            NativePointer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }

    public class Factory : ComObject
    {
        public Factory() : this(FactoryType.SingleThreaded, DebugLevel.None)
        {
        }

        public Factory(FactoryType factoryType) : this(factoryType, DebugLevel.None)
        {
        }

        public Factory(FactoryType factoryType, DebugLevel debugLevel)
        {
            NativePointer = Identity.Next();
            FactoryType = factoryType;
            DebugLevel = debugLevel;
        }

        internal FactoryType FactoryType { get; }

        internal DebugLevel DebugLevel { get; }

        protected override void Dispose(bool disposing)
        {
            NativePointer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Made from a Direct3D/DXGI device; the stand-in needs nothing from it.
    /// </summary>
    public class Device : Resource
    {
        public Device(SharpDX.DXGI.Device dxgiDevice) : base(new Factory())
        {
        }
    }
}
