/*
 * Fluent builder for discovery options: each method sets one option and returns the same instance,
 * so calls can be chained. Only one filter is held, so a later filter call replaces any earlier
 * one, while the exported-types flag is set apart from the filter.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SysaLix.Service
{
    public class BuiltinDiscovererConfig
    {
        /// <summary>
        /// Stays null until one of the filter methods runs.
        /// </summary>
        internal IServiceFilter Filter { get; private set; }

        public bool ExportedTypesOnly { get; private set; }

        public BuiltinDiscovererConfig()
        {
        }

        /// <summary>
        /// Keeps the providers of the assembly that calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BuiltinDiscovererConfig CallingAssemblyOnly()
        {
            this.Filter = new CallingAssemblyOnlyFilter(Assembly.GetCallingAssembly());
            return this;
        }

        public BuiltinDiscovererConfig SetExportedTypesOnly()
        {
            ExportedTypesOnly = true;
            return this;
        }

        public BuiltinDiscovererConfig ExecutingAssemblyOnly()
        {
            this.Filter = new ExecutingAssemblyOnlyFilter();
            return this;
        }

        public BuiltinDiscovererConfig UseCustomFilter(Func<Assembly, Type, ServiceProviderAttribute, bool> func)
        {
            this.Filter = new CustomServiceFilter(func);
            return this;
        }

        public BuiltinDiscovererConfig UseCustomFilter(IServiceFilter filter)
        {
            // Passing null here leaves Filter null again.
            this.Filter = filter;
            return this;
        }
    }
}
