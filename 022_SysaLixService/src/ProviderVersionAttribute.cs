/*
 * Class-only, non-inherited attribute holding a provider version parsed from text such as "1.2";
 * Version.Parse throws on malformed text.
 */
using System;

namespace SysaLix.Service
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ProviderVersionAttribute : Attribute
    {
        public Version Version { get; }

        public ProviderVersionAttribute(string version)
        {
            Version = Version.Parse(version);
        }
    }
}
