/*
 * Exposes a native copy routine through one shared instance, since the private constructor blocks
 * others. MemoryCopy forwards each call, and the finalizer tears the native environment down once.
 */
using System;
using System.Runtime.InteropServices;

namespace Utility
{
    public sealed class MemoryCopyTask
    {
        public bool IsDisposed { get; private set; } = false;

        /// <summary>Gets the instance.</summary>
        /// <value>The instance.</value>
        public static MemoryCopyTask Instance { get; } = new MemoryCopyTask();

        [DllImport("LBTMem.dll", EntryPoint = "destroyLBTMemEnv", CallingConvention = CallingConvention.Cdecl)]
        static private extern void destroyLBTMemEnv();

        [DllImport("LBTMem.dll", EntryPoint = "LBTMemcpy", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static private extern bool LBTMemcpy(IntPtr pvDst, IntPtr pvSrc, int nLen, int nTryTimes, int nTimeOutMSPerTry);
        private MemoryCopyTask()
        {
        }

        /// <summary>
        /// The native function takes the destination first, so src and dst are swapped here. The
        /// result is its success flag, marshalled from one byte.
        /// </summary>
        public bool MemoryCopy(IntPtr src, IntPtr dst, int length, int retryTimes, int timeoutMs) => LBTMemcpy(dst, src, length, retryTimes, timeoutMs);

        /// <summary>
        /// Only the finalizer calls this. The IsDisposed check stops destroyLBTMemEnv from running
        /// twice.
        /// </summary>
        private void Dispose()
        {
            if (IsDisposed)
                return;

            destroyLBTMemEnv();
            GC.SuppressFinalize(this);

            IsDisposed = true;
        }

        ~MemoryCopyTask()
        {
            Dispose();
        }
    }
}
