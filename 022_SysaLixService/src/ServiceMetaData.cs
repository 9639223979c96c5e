using System.Collections.Generic;



namespace SysaLix.Service
{
    public class ServiceMetaData
    {
        public string Id { get; set; }

        /// <summary>
        /// 服务提供方Id
        /// </summary>
        public string ProviderId { get; set; }

        /// <summary>
        /// 服务提供方名称
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// 服务名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 启动类型
        /// </summary>
        public StartType StartType { get; set; }

        /// <summary>
        /// 依赖项的配置
        /// </summary>
        public List<DependencyConfigData> Dependencies { get; set; } = new List<DependencyConfigData>();
    }
}
