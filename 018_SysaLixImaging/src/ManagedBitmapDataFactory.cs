/*
 * Creates managed bitmap buffers backed by byte arrays rented from the shared ArrayPool. Each Item
 * rents on construction and adds the rented length to _dataUsed. Its first Dispose returns the
 * array and subtracts the same length. Interlocked updates let items on different threads adjust
 * the counter safely.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Threading;
using SysaLix.Imaging.Exceptions;

namespace SysaLix.Imaging
{
    /// <summary>
    ///     工厂创建的对象依赖于ArrayPool，故ArrayPool不能变回收，否则会导致对应的条目内存回收而造成的内存溢出。
    /// </summary>
    public class ManagedBitmapDataFactory
    {
        /// <summary>
        /// The process-wide shared pool. Items keep a reference to it to return their arrays.
        /// </summary>
        private readonly ArrayPool<byte> _pool;
        /// <summary>
        /// Sums the lengths of the rented arrays, which can exceed the requested sizes.
        /// </summary>
        private long _dataUsed;

        /// <summary>
        ///     获取已占用的数据长度。
        /// </summary>
        public long DataUsed => _dataUsed;

        /// <summary>
        ///     创建 <see cref="ManagedBitmapDataFactory"/> 的实例。
        /// </summary>
        public ManagedBitmapDataFactory()
        {
            _pool = ArrayPool<byte>.Shared;
        }

        /// <summary>
        ///     创建条目。
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="formatInfo"></param>
        /// <param name="aligned"></param>
        /// <returns></returns>
        public IManagedBitmapData Create(int width, int height, PixelFormatInfo formatInfo, bool aligned) => new Item(
            this, width, height, formatInfo, aligned);

        #region Nested type: Item

        /// <summary>
        /// Owns one rented array and the ManagedBitmapData view over it.
        /// </summary>
        private sealed class Item : IManagedBitmapData
        {
            private readonly byte[] _data;
            private readonly ArrayPool<byte> _pool;
            private readonly ManagedBitmapData<byte> _bitmapData;
            private readonly ManagedBitmapDataFactory _factory;

            public Item(ManagedBitmapDataFactory factory, int width, int height, PixelFormatInfo formatInfo,
                bool aligned)
            {
                _factory = factory;
                _pool = factory._pool;
                var bytesNeed = formatInfo.GetDataLength(width, height, aligned);
                // The pool rents by int length, so anything above int.MaxValue is rejected before
                // Rent.
                if (bytesNeed > int.MaxValue)
                {
                    throw new ImageException("Data Length Limit To 2GB");
                }
                // Rent may hand back a longer array than asked for. _data.Length, not bytesNeed,
                // is used for the accounting, so the add and the subtract match.
                _data = _pool.Rent((int) bytesNeed);
                Interlocked.Add(ref _factory._dataUsed, _data.Length);
                // The stride is recomputed with the same aligned flag used for the length, and
                // pixels start at offset 0.
                _bitmapData = new ManagedBitmapData<byte>(_data, width, height, formatInfo.GetStride(width, aligned),
                    0, formatInfo);
            }

            /// <inheritdoc />
            public void Use(Action<IBitmapData> action) => _bitmapData.Use(action);

            /// <inheritdoc />
            public void Dispose()
            {
                // Makes a repeated Dispose a no-op, so the array is not returned twice and the
                // counter is not decremented twice.
                if (_bitmapData.IsDisposed)
                {
                    return;
                }
                _bitmapData.Dispose();
                // The view is marked disposed before the array goes back to the pool.
                _pool.Return(_data);
                Interlocked.Add(ref _factory._dataUsed, -_data.Length);
            }
        }

        #endregion
    }
}
