/*
 * Adapts a delegate to IServiceFilter: AllowAdd passes the assembly, provider type and attribute
 * straight to the delegate and returns its answer, so the delegate alone decides which providers
 * are added.
 */
using SysaLix.Service;
using System;
using System.Reflection;

namespace SysaLix.Service
{
    public class CustomServiceFilter : IServiceFilter
    {
        private readonly Func<Assembly, Type, ServiceProviderAttribute, bool> _func;

        public CustomServiceFilter(Func<Assembly, Type, ServiceProviderAttribute, bool> func)
        {
            _func = func;
        }

        public bool AllowAdd(Assembly assembly, Type providerType, ServiceProviderAttribute attribute)
        {
            return _func.Invoke(assembly, providerType, attribute);
        }
    }
}
