/*
 * Provides two shared comparers over Comparer<T>.Default. Asc keeps the default order, and Desc
 * swaps the arguments, so sorting with Desc gives descending order.
 */
using System.Collections.Generic;

namespace Utility
{
    internal sealed class DefaultComparer<T> : IComparer<T>
    {
        private readonly System.Func<T, T, int> _comparer;

        public static readonly DefaultComparer<T> Desc = new DefaultComparer<T>(true);
        public static readonly DefaultComparer<T> Asc = new DefaultComparer<T>(false);

        private DefaultComparer(bool desc)
        {
            // Swapping x and y flips the sign of the result. For example, with ints, Compare(1, 2)
            // is positive under Desc and negative under Asc.
            _comparer = desc 
                ? new System.Func<T, T, int>((x, y) => Comparer<T>.Default.Compare(y, x)) 
                : new System.Func<T, T, int>((x, y) => Comparer<T>.Default.Compare(x, y));
        }

        public int Compare(T x, T y) => _comparer(x, y);
    }
}
