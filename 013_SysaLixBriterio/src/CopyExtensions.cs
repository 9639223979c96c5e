/*
 * Extension methods that call DeepCopy or ShallowCopy and cast the result back to the receiver's
 * static type.
 */
using SysaLix;

namespace SysaLix.Briterio
{
    namespace @_
    {
        public static class CopyExtensions
        {
            public static T DeepCopyExt<T>(this T obj) where T : IDeepCopy
            {
                // A null reference receiver yields null; a copy of another type throws
                // InvalidCastException.
                return (T)obj?.DeepCopy();
            }

            public static T ShallowCopyExt<T>(this T obj) where T : IShallowCopy
            {
                return (T)obj?.ShallowCopy();
            }
        }

    }

}
