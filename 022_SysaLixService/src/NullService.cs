/*
 * Placeholder component that ContainerItem installs when no provider is found: it reports version
 * 0.0, no roles and no dependencies, and throws InvalidOperationException from GetInterface and
 * DoWork.
 */
using System;
using System.Threading;
using SysaLix.Common;

namespace SysaLix.Service
{

    internal sealed class NullService : IServiceComponent
    {
        public Version Version { get; } = new Version(0, 0);
        public Type[] RoleInterfaces { get; } = Array.Empty<Type>();
        public RoleDependent[] DependencyInterface { get; } = Array.Empty<RoleDependent>();

        public IRoleInterface GetInterface(Type interfaceType)
        {
            throw new InvalidOperationException("不可以对NullService进行操作");
        }

        public IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException("不可以对NullService进行操作");
        }

        public void Dispose()
        {
        }
    }
}
