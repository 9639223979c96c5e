/*
 * Holds one service's dependency slots, keyed by slot id, each a RoleDependentContextItem.
 * UpdateFromInstance rebuilds the slots from the component's declared dependencies, and each new
 * slot at once tries to bind the service recorded for it in the metadata. Callers then rebind
 * slots with SetRoleDependent, fetch role interfaces with GetRole, and ContainerItem.Start runs
 * CheckDependents before launching work.
 */
using System.Collections.Generic;
using SysaLix.Common;

namespace SysaLix.Service
{
    public class RoleDependentContext
    {
        public IReadOnlyCollection<RoleDependentContextItem> Items => _dependencies.Values;
        public IServiceContainer Container => _container;

        public RoleDependentContext(IServiceContainer container, ContainerItem containerItem)
        {
            _container = container;
            _containerItem = containerItem;
            _serviceMeta = _containerItem.MetaData;
            _dependencies = new Dictionary<string, RoleDependentContextItem>();
        }

        private readonly IServiceContainer _container;
        private readonly ContainerItem _containerItem;
        private readonly ServiceMeta _serviceMeta;

        private readonly Dictionary<string, RoleDependentContextItem> _dependencies;

        /// <summary>
        /// A duplicate id returns -1 and keeps the existing slot; the new slot is stored before
        /// binding from metadata, so it stays even when that binding fails.
        /// </summary>
        public IActionResult AddDependent(RoleDependent roleDependent)
        {
            if (this._dependencies.ContainsKey(roleDependent.Id))
            {
                return new ActionResult(-1, "重复的依赖项ID");
            }
            lock (_dependencies)
            {
                var item = new RoleDependentContextItem(_container, _serviceMeta, roleDependent);
                this._dependencies.Add(roleDependent.Id,item);
                item.UpdateFromMetaData();
            }

            return ActionResult.OK;
        }

        /// <summary>
        /// 从服务实例重新初始化依赖项
        /// </summary>
        public void UpdateFromInstance()
        {
            // Slots are cleared first, so a null instance leaves none and CheckDependents then
            // passes with no checks.
            this._dependencies.Clear();
            if (_containerItem.ServiceInstance==null)
            {
                return;
            }
            foreach (var d in _containerItem.ServiceInstance.DependencyInterface)
            {
                this.AddDependent(d);
            }
        }

        /// <summary>
        /// An unknown slot id returns -1; a known one binds the service and records the choice in
        /// the metadata.
        /// </summary>
        public IActionResult SetRoleDependent(string depId, ContainerItem selectedItem)
        {
            if (!_dependencies.ContainsKey(depId))
            {
                return new ActionResult(-1, "无效的依赖项ID");
            }
            return _dependencies[depId].SetRoleDependent(selectedItem);
        }
        
        public IActionResult<T> GetRole<T>(string depId) where T:IRoleInterface
        {
            // An unknown slot id returns -1; otherwise the slot resolves the interface from its
            // bound service.
            if (!_dependencies.ContainsKey(depId))
            {
                return new ActionResult<T>(-1, "无效的依赖项ID");
            }
            return _dependencies[depId].GetInterface<T>();
        }

        /// <summary>
        /// Stops at the first failing slot: unbound gives -1, a disabled bound service -2, a bound
        /// service in Error -3. A bound service that is merely stopped passes, and nothing here
        /// starts it.
        /// </summary>
        public IActionResult CheckDependents()
        {
            foreach (var dItem in Items)
            {
                if (dItem.DependentService==null)
                {
                    return new ActionResult(-1, "未配置服务依赖项");
                }
                if (dItem.DependentService.StartType == StartType.Disable)
                {
                    return new ActionResult(-2, "依赖服务已禁用");
                }

                if (dItem.DependentService.Status == ServiceState.Error)
                {
                    return new ActionResult(-3, "依赖服务未正确运行");
                }
            }
            return ActionResult.OK;
        }

    }

}
