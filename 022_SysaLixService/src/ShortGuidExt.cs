/*
 * Builds a 22-character, URL-friendly text form of a Guid.
 */
using System;

namespace SysaLix.Service
{
    public static class ShortGuidExt
    {
        public static string ToShortString(this Guid guid)
        {
            string encoded = Convert.ToBase64String(guid.ToByteArray());
            // A Guid's 16 bytes always encode to 24 Base64 characters ending in "==". Dropping
            // those leaves 22, and '+' and '/' become '-' and '_'.
            return encoded.Substring(0, encoded.Length - 2) 
                .Replace('+', '-')
                .Replace('/', '_');
           
        }
        public static string NewShortString()
        {
            return ToShortString(Guid.NewGuid());
        }
    }
}
