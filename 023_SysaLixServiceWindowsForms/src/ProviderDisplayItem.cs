using System.ComponentModel;

namespace SysaLix.Service.WindowsForms
{
    /// <summary>
    /// 提供器显示项
    /// </summary>
    public sealed class ProviderDisplayItem
    {
        /// <summary>
        /// 提供器信息
        /// </summary>
        [Browsable(false)]
        public ServiceProviderInfo ProviderInfo { get; }

        /// <summary>
        /// 标识符
        /// </summary>
        [DisplayName("标识符")]
        public string Id => ProviderInfo.Id;

        /// <summary>
        /// 名称
        /// </summary>
        [DisplayName("名称")]
        public string Name => ProviderInfo.Name;

        /// <summary>
        /// 描述
        /// </summary>
        [DisplayName("描述")]
        public string Description => ProviderInfo.Description;

        /// <summary>
        /// 初始化 <see cref="ProviderDisplayItem"/> 实例
        /// </summary>
        /// <param name="item">服务提供器</param>
        public ProviderDisplayItem(IServiceProvider item) => ProviderInfo = item.ProviderInfo;
    }
}
