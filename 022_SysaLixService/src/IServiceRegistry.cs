/*
 * Registry of service providers that lists them, registers new ones and finds one by its provider
 * id.
 */
using System;
using System.Collections.Generic;

namespace SysaLix.Service
{
    public interface IServiceRegistry
    {
        IReadOnlyCollection<IServiceProvider> Providers { get;}
        bool Register(IServiceProvider provider);
        IServiceProvider GetProvider(string providerId);
    }
}
