/*
 * One dependency slot of a service: it copies the slot description from a RoleDependent and holds
 * the ContainerItem bound to it. Binding through SetRoleDependent also records the choice in the
 * owning service's metadata via ConfigDependent, and UpdateFromMetaData binds from a recorded
 * entry by looking the service up in the container. GetInterface asks the bound service's instance
 * for the role type T and checks what comes back.
 */
using System;
using System.Linq;
using SysaLix.Common;

namespace SysaLix.Service
{
    public sealed class RoleDependentContextItem
    {
        public string Id { get; }
        public string DependentName { get; }
        public string Description { get; }

        /// <summary>
        /// Both are null while no service is bound.
        /// </summary>
        public string ServiceName => DependentService?.Name;
        public string ServiceId => DependentService?.Id;


        public RoleDependent DependencyInfo { get; }

        public ContainerItem DependentService { get; private set; }

        public RoleDependentContextItem(IServiceContainer container, ServiceMeta metaData,RoleDependent dependencyInfo)
        {
            _metaData = metaData;
            _container = container;
            DependencyInfo = dependencyInfo;
            Id = dependencyInfo.Id;
            DependentName = dependencyInfo.Name;
            Description = dependencyInfo.Description;
            RoleInterfaceType = dependencyInfo.RoleInterfaceType;
        }

        public Type RoleInterfaceType { get; }


        public IActionResult SetRoleDependent(ContainerItem selectedItem)
        {
            // The slot is bound before the metadata is updated, so it stays bound even when
            // recording the choice fails.
            this.DependentService = selectedItem;

            return _metaData.ConfigDependent(this.DependencyInfo, selectedItem);
        }

        public IActionResult<T> GetInterface<T>() where T:IRoleInterface
        {
            // Failure codes: -2 when nothing is bound or the bound service has no instance, -3
            // when the instance returns null for the type, -4 when the returned object is not a T.
            if (this.DependentService==null)
            {
                return new ActionResult<T>(-2, "未配置服务依赖");
            }

            var instance = DependentService.ServiceInstance;
            if (instance == null)
            {
                return new ActionResult<T>(-2, "服务未实例化");
            }

            var inter = instance.GetInterface(typeof(T));
            if (inter == null)
            {
                return new ActionResult<T>(-3, "服务未能提供指定接口");
            }
            T interInstance;
            if (inter is T t)
            {
                interInstance = t;
            }
            else
            {
                return new ActionResult<T>(-4, "服务提供接口不匹配");
            }

            return new ActionResult<T>(interInstance);
        }

        private readonly IServiceContainer _container;
        private readonly ServiceMeta _metaData;

        public IActionResult UpdateFromMetaData()
        {
            // Takes the first metadata entry whose DependentId matches this slot; no entry, or a
            // blank ServiceId, leaves the slot unbound and returns OK, and a failed container
            // lookup is returned as is.
            var depItem = _metaData.Dependencies.FirstOrDefault(d => d.DependentId == this.Id);
            if (depItem==null||string.IsNullOrWhiteSpace(depItem.ServiceId))
            {
                return ActionResult.OK;
            }
            var r = _container.GetService(depItem.ServiceId);
            if (!r.Success)
            {
                return r;
            }
            return SetRoleDependent(r.Data);
        }
    }
}
