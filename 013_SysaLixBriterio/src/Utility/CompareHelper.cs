/*
 * Picks the larger or smaller of two values with the default comparer; on a tie, Max and Min both
 * return y.
 */
using System.Collections.Generic;

namespace SysaLix.Briterio.Utility
{
    public static class CompareHelper
    {
        public static T Max<T>(T x, T y) where T : System.IComparable<T>
            => Comparer<T>.Default.Compare(x, y) > 0 ? x : y;

        public static T Min<T>(T x, T y) where T : System.IComparable<T>
            => Comparer<T>.Default.Compare(x, y) < 0 ? x : y;

    }
}
