using System.ComponentModel;

namespace SysaLix.Service.WindowsForms
{
    /// <summary>
    /// 服务依赖列表项
    /// </summary>
    public class ServiceDepItem
    {
        /// <summary>
        /// 容器列表项
        /// </summary>
        [Browsable(false)]
        public ContainerItem ContainerItem { get; }

        /// <summary>
        /// 依赖关系信息
        /// </summary>
        [Browsable(false)]
        public RoleDependentContextItem DependencyInfo { get; }

        /// <summary>
        /// 角色名称
        /// </summary>
        public string Name => DependencyInfo.DependentName;

        /// <summary>
        /// 描述
        /// </summary>
        public string Description => DependencyInfo.Description;

        /// <summary>
        /// 服务名称
        /// </summary>
        public string ServiceName => DependencyInfo.ServiceName;

        /// <summary>
        /// 初始化 <see cref="ServiceDepItem"/> 实例
        /// </summary>
        /// <param name="containerItem">容器列表项</param>
        /// <param name="dependencyInfo">依赖关系信息</param>
        public ServiceDepItem(ContainerItem containerItem, RoleDependentContextItem dependencyInfo)
        {
            // The container is stored as given and never read by the display columns; it is hidden
            // from the grid, so a null value does not affect binding.
            ContainerItem = containerItem;
            // Name, Description and ServiceName read through DependencyInfo on every access, so a
            // null argument fails only when the grid reads a row, not here.
            DependencyInfo = dependencyInfo;
        }
    }
}
