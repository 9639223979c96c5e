/*
 * Reinterprets raw memory as unmanaged values, read either from a pointer or from a stream. The
 * pointer reader advances the caller's pointer, so consecutive calls read consecutive fields.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SysaLix.Imaging.Utility
{
    public static class CastHelper
    {
        /// <summary>
        /// 读值，正确类型为 TOut
        /// </summary>
        /// <typeparam name="TIn">输入类型（只做类型转换用）</typeparam>
        /// <typeparam name="TOut">输出类型（以该类型为准进行数据读取）</typeparam>
        /// <remarks>注意实际输出对象的生命周期</remarks>
        public static unsafe TOut BitCast<TOut, TIn>(TIn* u1)
            where TOut : unmanaged
            where TIn : unmanaged
        {
            // Reads sizeof(TOut) bytes starting at u1, whatever the size of TIn.
            return *((TOut*)u1);
        }

        /// <summary>
        /// 读指针数据
        /// </summary>
        /// <returns>返回读取的字节数，指针值偏移</returns>
        public static unsafe int CastRead<T>(ref byte* p, out T v)
            where T : unmanaged
        {
            v = *(T*)p;
            // Moves the caller's pointer past the value, by 4 for an int for example, so the next
            // call reads the following field.
            p += sizeof(T);
            return sizeof(T);
        }

        public static unsafe int CastRead<T>(this Stream stream, out T v)
            where T : unmanaged
        {
            v = default;
            byte[] bytes = new byte[sizeof(T)];
            // Uses a single Read call. A short read, at end of stream or otherwise, returns the
            // byte count and leaves v at default.
            int dataLength = stream.Read(bytes, 0, sizeof(T));
            if (dataLength != sizeof(T))
                return dataLength;

            GCHandle pin =default;
            try
            {
                //固定bytes数组地址
                pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);

                // The array is pinned so its address stays fixed while the bytes are marshalled
                // into T.
                v = Marshal.PtrToStructure<T>(pin.AddrOfPinnedObject());
            }
            finally
            {
                // Freed in finally so the pin is released even if marshalling throws; IsAllocated
                // covers the case where Alloc itself failed.
                if(pin.IsAllocated)
                    pin.Free();
            }

            return dataLength;
        }
    }
}
