/*
 * Marks a class with a version parsed from a string such as "1.2.3"; a malformed string makes
 * Version.Parse throw when the attribute is created.
 */
using System;

namespace SysaLix.Service
{
    [AttributeUsage(AttributeTargets.Class, Inherited =false)]
    public class ServiceVersionAttribute:Attribute
    {
        public Version Version { get; }
        public ServiceVersionAttribute(string version)
        {
            Version = Version.Parse(version);
        }
    }
}
