/*
 * Array helpers built on Span: Fill overwrites every slot in place and returns the same array so
 * calls can chain, Create allocates and fills, and DisposeAll disposes each non-null element.
 */
using System;

namespace SysaLix.Briterio.Utility
{
    public static class ArrayHelper
    {
        public static T[] Fill<T>(this T[] array, T value)
        {
            Span<T> span = new Span<T>(array);
            span.Fill(value);
            return array;
        }

        public static T[] Create<T>(int length, T initValue)
        {
            var array = new T[length];
            // A length of 0 gives an empty array, and Fill then does nothing.
            array.Fill(initValue);
            return array;
        }

        /// <summary>
        /// Disposes every element of the array; null elements are skipped.
        /// </summary>
        public static void DisposeAll<T>(this T[] array) where T : IDisposable
        {
            foreach (var item in array)
                item?.Dispose();
        }
    }
}
