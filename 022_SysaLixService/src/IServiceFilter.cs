/*
 * Decides whether a provider type found in an assembly, with its attribute, may be added.
 */
using System;
using System.Reflection;

namespace SysaLix.Service
{
    public interface IServiceFilter
    {
        bool AllowAdd(Assembly assembly, Type providerType, ServiceProviderAttribute attribute);
    }
}
