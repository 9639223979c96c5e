/*
 * Searches for service providers; inside this namespace IServiceProvider means the local
 * interface, not System.IServiceProvider.
 */
using System;

namespace SysaLix.Service
{
    public interface IServiceDiscoverer
    {
        IServiceProvider[] Search();
    }
}
