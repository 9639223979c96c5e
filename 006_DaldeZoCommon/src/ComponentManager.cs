using SysaLix.Common;
using SysaLix.Service;
using SysaLix.Service.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DaldeZo.Common
{
    /// <summary>
    /// 依赖组件管理: the program's own dependency slots, each filled by one service of the container
    /// that provides the slot's role interface. The chosen service of each slot is kept in the
    /// storage and restored by <see cref="Init"/>.
    /// </summary>
    public sealed class ComponentManager
    {
        private const string StorageKey = "ComponentDependents";

        private readonly IServiceContainer _container;
        private readonly IObjectStorage _storage;
        private readonly List<ComponentDependentContext> _dependents = new List<ComponentDependentContext>();

        public IReadOnlyList<ComponentDependentContext> Dependents => _dependents;

        public ComponentManager(IServiceContainer container, IObjectStorage storage)
        {
            _container = container;
            _storage = storage;
        }

        /// <summary>
        /// Adds a slot; the name is its key for <see cref="GetComponent{T}"/>. Returns -1 for a
        /// name already added.
        /// </summary>
        public IActionResult AddDependent(string name, Type interfaceType)
        {
            if (_dependents.Any(d => d.Id == name))
            {
                return new ActionResult(-1, "重复的依赖项ID");
            }
            _dependents.Add(new ComponentDependentContext(new RoleDependent(name, name, null, interfaceType), _container));
            return ActionResult.OK;
        }

        /// <summary>
        /// Selects in each slot the service saved for it. Call it after the container is restored;
        /// a saved service that is no longer in the container leaves its slot empty.
        /// </summary>
        public void Init()
        {
            var saved = _storage.Fetch<List<DependencyConfigData>>(StorageKey);
            foreach (var dependent in _dependents)
            {
                dependent.Clear();
                var item = saved.Success ? saved.Data?.FirstOrDefault(d => d.DependentId == dependent.Id) : null;
                dependent.SetSelectedId(item?.ServiceId);
            }
        }

        /// <summary>
        /// Keeps the current choice of every slot in the storage.
        /// </summary>
        public IActionResult Save()
        {
            var data = _dependents.Select(d => new DependencyConfigData
            {
                DependentId = d.Id,
                DependentName = d.Name,
                DependentDescription = d.Description,
                ServiceId = d.SelectedId,
                ServiceName = d.SelectedName,
            }).ToList();
            try
            {
                return _storage.Save(StorageKey, data);
            }
            catch (Exception e)
            {
                return new ActionResult(-1, e);
            }
        }

        /// <summary>
        /// The role interface T of the service chosen for the slot. Error codes: -1 unknown slot,
        /// -2 no service chosen or not instantiated, -3 the service does not provide T.
        /// </summary>
        public ActionResult<T> GetComponent<T>(string name)
        {
            var dependent = _dependents.FirstOrDefault(d => d.Id == name);
            if (dependent == null)
            {
                return new ActionResult<T>(-1, "无效的依赖项ID");
            }
            var instance = dependent.SelectedItem?.ServiceInstance;
            if (instance == null)
            {
                return new ActionResult<T>(-2, "未配置服务依赖");
            }
            // Matched as the container matches services to a role interface.
            if (!instance.RoleInterfaces.Any(typeof(T).IsAssignableFrom) || !(instance.GetInterface(typeof(T)) is T component))
            {
                return new ActionResult<T>(-3, "服务未能提供指定接口");
            }
            return new ActionResult<T>(component);
        }
    }
}
