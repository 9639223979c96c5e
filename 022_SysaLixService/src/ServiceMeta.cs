/*
 * Wraps one service's ServiceMetaData with the store it came from. Setters change only the
 * in-memory record, and nothing is persisted until Save or ConfigDependent writes the whole record
 * back through Update. Id and ProviderId are read-only here.
 */
using SysaLix.Common;
using System.Collections.Generic;
using System.Linq;



namespace SysaLix.Service
{
    public sealed class ServiceMeta
    {
        private readonly IServiceMetaStorage _metaStorage;
        private readonly ServiceMetaData _info;

        public string Id => _info.Id;

        public string ProviderId => _info.ProviderId;

        public string ProviderName
        {
            get => _info.ProviderName;
            set => _info.ProviderName = value;
        }

        public string Name
        {
            get => _info.Name;
            set => _info.Name = value;
        }

        public string Remark
        {
            get => _info.Remark;
            set => _info.Remark = value;
        }

        public StartType StartType
        {
            get => _info.StartType;
            set => _info.StartType = value;
        }

        /// <summary>
        /// 获取依赖项的配置信息
        /// </summary>
        public List<DependencyConfigData> Dependencies => _info.Dependencies;


        public ServiceMeta(IServiceMetaStorage metaStorage, ServiceMetaData info)
        {
            _metaStorage = metaStorage;
            _info = info;
        }

        /// <summary>
        /// 保存服务的配置
        /// </summary>
        /// <returns></returns>
        public IActionResult Save()
        {
            // Writes the whole record, including every pending property change and the current
            // dependency list.
            return _metaStorage.Update(_info);
        }

        /// <summary>
        /// 配置依赖
        /// </summary>
        /// <param name="roleDependent">依赖项</param>
        /// <param name="selectedItem">选择的服务</param>
        /// <returns>返回配置结果</returns>
        public IActionResult ConfigDependent(RoleDependent roleDependent, ContainerItem selectedItem)
        {
            // Entries are matched by DependentId, so configuring the same dependency again
            // overwrites its entry instead of adding another one.
            var dataItem = Dependencies.FirstOrDefault(d => d.DependentId == roleDependent.Id);
            if (dataItem == null)
            {
                dataItem = new DependencyConfigData();
                Dependencies.Add(dataItem);
            }
            // A null selectedItem clears the chosen service but keeps the entry and its dependency
            // details.
            dataItem.ServiceId = selectedItem?.Id;
            dataItem.ServiceName = selectedItem?.Name;
            dataItem.DependentId = roleDependent.Id;
            dataItem.DependentName = roleDependent.Name;
            dataItem.DependentDescription = roleDependent.Description;
            return Save();
        }
    }
}
