/*
 * Marker attribute with no data that can be applied only to assemblies.
 */
using System;

namespace SysaLix.Service
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PluginLibAttribute : Attribute
    {
        public PluginLibAttribute()
        {
        }
    }
}
