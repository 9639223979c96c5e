/*
 * Base for service components: it starts at version 0.0 with no role interfaces and no
 * dependencies, which subclasses replace through the protected setters, and leaves DoWork and
 * GetInterface abstract.
 */
using System;
using System.Threading;
using SysaLix.Common;

namespace SysaLix.Service
{
    public abstract class ServiceComponentBase : IServiceComponent
    {
        public Version Version { get; protected set; } = new Version();
        public Type[] RoleInterfaces { get; protected set; } = Array.Empty<Type>();
        public RoleDependent[] DependencyInterface { get; protected set; } = Array.Empty<RoleDependent>();
        public abstract IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken);
        public abstract IRoleInterface GetInterface(Type interfaceType);


        public bool IsDisposed { get; private set; }

        protected void ThrowExceptionIfDisposed() { if (IsDisposed) throw new ObjectDisposedException(this.GetType().Name); }
        /// <summary>
        /// Only flips IsDisposed, once; an override that frees its own resources must call this
        /// base, or IsDisposed stays false and ThrowExceptionIfDisposed never throws.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ServiceComponentBase() { Dispose(false); }
    }
}
