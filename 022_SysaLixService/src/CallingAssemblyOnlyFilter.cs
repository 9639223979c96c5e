using System;
using System.Reflection;

namespace SysaLix.Service
{
    /// <summary>
    /// Accepts only providers whose assembly has the same full name as the one captured at
    /// construction.
    /// </summary>
    public class CallingAssemblyOnlyFilter : IServiceFilter
    {
        private readonly Assembly _assembly;

        public CallingAssemblyOnlyFilter()
        {
            // The calling assembly is captured once, when the filter is constructed, and not on
            // each check.
            _assembly = Assembly.GetCallingAssembly();
        }

        public bool AllowAdd(Assembly assembly, Type providerType, ServiceProviderAttribute attribute)
        {
            return _assembly.FullName.Equals(assembly.FullName);
        }
    }
}
