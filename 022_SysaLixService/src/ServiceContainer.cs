/*
 * Holds the installed services in memory and keeps them in step with the metadata and data stores.
 * CreateService builds a service through a provider from Registry, saves its metadata and then
 * indexes it. Restore rebuilds the same in-memory state from whatever MetaStorage enumerates. A
 * list keeps insertion order and a dictionary indexes by Id, and only AddInternal and Remove
 * change either one. Each item's Message events are re-raised as the container's Message event.
 * CreateService raises ServiceInstall and Remove raises ServiceUninstall, but Restore raises no
 * install event.
 */
using SysaLix.Common;
using SysaLix.Service.Storage;
using System;
using System.Collections.Generic;
using System.Linq;



namespace SysaLix.Service
{
    public class ServiceContainer : IServiceContainer, IServiceQuery
    {
        public  event EventHandler<ContainerItem> ServiceInstall;
        public event EventHandler<ContainerItem> ServiceUninstall;
        public event EventHandler<MessageEventArgs> Message;

        /// <summary>
        /// Keeps services in the order they were added; Items, QueryService and the second pass of
        /// Restore all walk this order.
        /// </summary>
        private readonly List<ContainerItem> _items = new List<ContainerItem>();
        /// <summary>
        /// Id index kept in step with _items; Dictionary.Add in AddInternal throws on a repeated
        /// Id.
        /// </summary>
        private readonly Dictionary<string, ContainerItem> _serviceKv = new Dictionary<string, ContainerItem>();


        public IReadOnlyCollection<ContainerItem> Items => _items;
        public IServiceMetaStorage MetaStorage { get; }
        public IServiceDataStorage DataStorage { get; }
        public IServiceRegistry Registry { get; }



        public ServiceContainer(
            IServiceMetaStorage serviceMetaStorage,
            IServiceDataStorage serviceDataStorage,
            IServiceRegistry registry)
        {
            MetaStorage = serviceMetaStorage;
            DataStorage = serviceDataStorage;
            Registry = registry;
        }

        /// <summary>
        /// Generates a fresh short id and delegates to the four-argument overload, so the duplicate
        /// check still applies.
        /// </summary>
        public IActionResult<ContainerItem> CreateService(string providerId, string name, string remark)
        {
            return CreateService(providerId, ShortGuidExt.NewShortString(), name, remark);
        }

        /// <summary>
        /// The steps run in a fixed order. The provider must be registered and the Id unused before
        /// anything is built. The instance is created before the metadata is saved, so a provider
        /// failure persists nothing. Only after a successful save are dependents initialised, the
        /// item indexed and the install event raised. A failure from either step comes back with
        /// its own code, message and exception.
        /// </summary>
        public IActionResult<ContainerItem> CreateService(string providerId, string id, string name, string remark)
        {
            var provider = Registry.GetProvider(providerId);
            if (provider == null)
            {
                return new ActionResult<ContainerItem>(-1, "未注册的服务提供方唯一编码");
            }

            // The duplicate check asks the persistent store, not the in-memory index.
            if (MetaStorage.GetServiceMeta(id).Success)
            {
                return new ActionResult<ContainerItem>(-1, "Id重复");
            }

            var meta = new ServiceMeta(MetaStorage, new ServiceMetaData
            {
                Id = id,
                Name = name, Remark = remark,
                ProviderId = providerId,
                ProviderName = provider.ProviderInfo.Name
            });
            var item = new ContainerItem(this, meta);
            var result = item.CreateServiceInstance();
            if (!result.Success)
            {
                return new ActionResult<ContainerItem>(result.Code, result.Message, result.Exception);
            }

            result = meta.Save();
            if (!result.Success)
            {
                return new ActionResult<ContainerItem>(result.Code, result.Message, result.Exception);
            }
            item.InitDependents();
            AddInternal(item);
            OnInstall(item);
            return new ActionResult<ContainerItem>(item);
        }

        /// <summary>
        /// Removal is allowed for a service with no instance, or one in Stop or Error state; any
        /// other state returns code -2 and changes nothing. On removal the item leaves both
        /// collections, loses its message forwarding and has its stored metadata and data deleted
        /// before ServiceUninstall fires.
        /// </summary>
        public IActionResult Remove(string serviceId)
        {
            var containerResult = GetService(serviceId);

            if (!containerResult.Success) return containerResult;
            var containerItem = containerResult.Data;
            if (containerItem.ServiceInstance != null
                && containerItem.Status != ServiceState.Stop
                && containerItem.Status != ServiceState.Error)
            {
                return new ActionResult(-2, "删除操作需要服务处于停止状态");
            }

            _items.Remove(containerItem);
            _serviceKv.Remove(serviceId);
            containerItem.Message -= OnContainerItemMessage;
            MetaStorage.Remove(serviceId);
            DataStorage.Remove(serviceId);
            OnUninstall(containerItem);
            return ActionResult.OK;
        }

        public IActionResult<ContainerItem> GetService(string serviceId)
        {
            if (!_serviceKv.TryGetValue(serviceId, out var item))
            {
                return new ActionResult<ContainerItem>(-1, "未找到服务");
            }

            return new ActionResult<ContainerItem>(item);
        }

        /// <summary>
        /// Matching is by assignability, so asking for a base interface also returns services that
        /// expose a derived one. Items without an instance are left out, and an empty array means
        /// no match.
        /// </summary>
        public ContainerItem[] QueryService(Type roleInterface)
        {
            return _items.Where(d => d.ServiceInstance != null && d.ServiceInstance.RoleInterfaces.Any(roleInterface.IsAssignableFrom)).ToArray();
        }

        /// <summary>
        /// Works in two passes: every stored service is added and instantiated first, then
        /// InitDependents runs on all items. This lets a dependency resolve to a service that
        /// appears later in the enumeration. A failed metadata lookup returns at once and leaves
        /// the items restored so far in place.
        /// </summary>
        public IActionResult Restore()
        {
            foreach (var metaData in MetaStorage.Enumerate())
            {
                var metaResult = MetaStorage.GetServiceMeta(metaData.Id);
                if (!metaResult.Success)
                {
                    return metaResult;
                }
                var item = new ContainerItem(this, metaResult.Data);
                AddInternal(item);
                item.CreateServiceInstance();
            }

            foreach (var containerItem in _items)
            {
                containerItem.InitDependents();
            }

            return ActionResult.OK;
        }

        private void AddInternal(ContainerItem containerItem)
        {
            containerItem.Message += OnContainerItemMessage;
            _serviceKv.Add(containerItem.Id, containerItem);
            _items.Add(containerItem);
        }

        public IObjectStorage GetObjectStorage(ContainerItem containerItem)
        {
            return DataStorage.GetStorage(containerItem.Id);
        }

        /// <summary>
        /// The record written here carries only Id, provider and text fields, not StartType or
        /// dependencies.
        /// </summary>
        protected virtual void OnInstall(ContainerItem e)
        {
            MetaStorage.Add(new ServiceMetaData
            {
                Id = e.Id,
                ProviderId = e.ProviderId,
                ProviderName = e.ProviderName,
                Name = e.Name,
                Remark = e.Remark,
            });
            ServiceInstall?.Invoke(this, e);
        }

        private void OnContainerItemMessage(object sender, MessageEventArgs e)
        {
            OnMessage(e);
        }

        protected virtual void OnUninstall(ContainerItem e)
        {
            ServiceUninstall?.Invoke(this, e);
        }

        protected virtual void OnMessage(MessageEventArgs e)
        {
            Message?.Invoke(this, e);
        }
    }
}
