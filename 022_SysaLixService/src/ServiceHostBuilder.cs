/*
 * Collects the registry, storages, container and discoverer through chained setters, each
 * returning the builder. Build fills any gaps with defaults and registers every provider the
 * discoverer finds. It then hands the parts to a ServiceManager. Setters may be called in any
 * order, and a later call for the same part replaces the earlier one.
 */
using System;
using SysaLix.Service.Discoverers;



namespace SysaLix.Service
{
    public class ServiceHostBuilder
    {
        private IServiceDiscoverer _discoverer;
        private IServiceRegistry _registry;
        private IServiceMetaStorage _metaStorage;
        private IServiceDataStorage _dataStorage;
        private IServiceContainer _container;

        public ServiceHostBuilder SetRegistry(IServiceRegistry registry)
        {
            _registry = registry;
            return this;
        }

        public ServiceHostBuilder SetMetaStorage(IServiceMetaStorage metaStorage)
        {
            _metaStorage = metaStorage;
            return this;
        }

        /// <summary>
        /// 设置需要使用的容器
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public ServiceHostBuilder SetContainer(IServiceContainer container)
        {
            _container = container;
            return this;
        }


        public ServiceHostBuilder SetDataStorage(IServiceDataStorage dataStorage)
        {
            _dataStorage = dataStorage;
            return this;
        }

        /// <summary>
        /// 设定服务发现器
        /// </summary>
        /// <param name="discoverer">发现器</param>
        /// <returns></returns>
        public ServiceHostBuilder SetDiscoverer(IServiceDiscoverer discoverer)
        {
            _discoverer = discoverer;
            return this;
        }

        public ServiceHostBuilder UseBuiltinDiscoverer(
            Func<BuiltinDiscovererConfig, BuiltinDiscovererConfig> config = null)
        {
            // A null config keeps the discoverer's defaults: no filter, and all types of loaded
            // assemblies.
            _discoverer = new ServiceDiscoverer(config);
            return this;
        }

        public ServiceHostBuilder UseLocalMetaStorage(string path)
        {
            _metaStorage = new LocalServiceMetaStorage(path);
            return this;
        }

        public ServiceHostBuilder UseLocalDataStorage(string path)
        {
            _dataStorage = new LocalServiceDataStorage(path);
            return this;
        }

        /// <summary>
        /// 生成服务主机对象 
        /// </summary>
        /// <returns></returns>
        public ServiceManager Build()
        {
            // Unset storages default to local storage under "Data". Any storage or registry that
            // was set is passed to the manager as given.
            var registry = _registry ?? new ServiceRegistry();
            var meta = _metaStorage ?? new LocalServiceMetaStorage("Data");
            var data = _dataStorage ?? new LocalServiceDataStorage("Data");
            // A container set through SetContainer is used as given and is not wired to the
            // registry or storages chosen here.
            var container = _container ?? new ServiceContainer(meta, data, registry);

            if (_discoverer != null)
            {
                // Discovery runs on every Build call; without a discoverer no provider is
                // registered unless the supplied registry already holds some.
                var providers = _discoverer.Search();
                foreach (var provider in providers)
                {
                    registry.Register(provider);
                }
            }

            return new ServiceManager(container, registry, data, meta);
        }
    }
}
