using System;
using System.Reflection;

namespace SysaLix.Service
{
    /// <summary>
    /// Accepts only providers whose assembly has the same full name as the one handed in at
    /// construction.
    /// </summary>
    public class CallingAssemblyOnlyFilter : IServiceFilter
    {
        private readonly Assembly _assembly;

        /// <summary>
        /// Takes the calling assembly from the caller: read here, it would be this library.
        /// </summary>
        public CallingAssemblyOnlyFilter(Assembly callingAssembly)
        {
            _assembly = callingAssembly;
        }

        public bool AllowAdd(Assembly assembly, Type providerType, ServiceProviderAttribute attribute)
        {
            return _assembly.FullName.Equals(assembly.FullName);
        }
    }
}
