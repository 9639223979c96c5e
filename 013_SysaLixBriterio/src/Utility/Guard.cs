/*
 * Throws ArgumentNullException when a reference is null; with no name given, the message uses the
 * type name plus " obj", for example "String obj".
 */
using System;

namespace SysaLix.Briterio.Utility
{
    public static class Guard
    {
        public static void CheckNotNull<T>(this T obj, string argumentName = null) where T : class
        {
            if (obj == null)
                throw new ArgumentNullException(argumentName ?? typeof(T).Name + " obj");
        }
    }
}
