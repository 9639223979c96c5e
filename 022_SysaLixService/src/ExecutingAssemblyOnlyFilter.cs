/*
 * Accepts only providers from the assembly that contains this filter class, since
 * GetExecutingAssembly is read in this constructor; assemblies are compared by full name.
 */
using System;
using System.Reflection;

namespace SysaLix.Service
{
    public class ExecutingAssemblyOnlyFilter : IServiceFilter
    {
        private readonly Assembly _assembly;

        public ExecutingAssemblyOnlyFilter()
        {
            _assembly = Assembly.GetExecutingAssembly();
        }

        public bool AllowAdd(Assembly assembly, Type providerType, ServiceProviderAttribute attribute)
        {
            return _assembly.FullName.Equals(assembly.FullName);
        }
    }
}
