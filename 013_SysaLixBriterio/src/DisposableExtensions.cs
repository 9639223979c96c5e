using System;

namespace SysaLix.Briterio
{
    public static class DisposableExtensions
    {
        /// <summary>
        /// Hands the object to func once and disposes it afterwards, returning func's result.
        /// </summary>
        public static TResult UseOnce<T, TResult>(this T obj, Func<T, TResult> func) where T : IDisposable
        {
            using (obj)
                return func(obj);
        }
    }
}
