/*
 * Describes a disposable component with a version, the role interfaces it offers, its dependencies
 * and an interface lookup.
 */
using System;

namespace SysaLix.Service
{
    public interface IComponent : IDisposable
    {
        Version Version { get; }
        Type[] RoleInterfaces { get; }
        RoleDependent[] DependencyInterface { get; }
        IRoleInterface GetInterface(Type interfaceType);
    }
}
