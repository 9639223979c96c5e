/*
 * Gives a running service a narrow view of its surroundings. Role lookups go to the
 * RoleDependentContext, and messages go to a callback supplied by the creator. Status,
 * configuration and object storage calls are forwarded unchanged to the owning ContainerItem, so
 * every result comes from there.
 */
namespace SysaLix.Service
{
    using SysaLix.Common;
    using System;

    /// <summary>
    /// 服务程序上下文对象
    /// </summary>
    public sealed class ServiceContext
    {
        private readonly RoleDependentContext _dependentContext;
        /// <summary>
        /// May be null; OutputMessage then drops messages silently.
        /// </summary>
        private readonly Action<string, MessageLevel> _onServiceMessage;
        private readonly ContainerItem _containerItem;

        /// <summary>
        /// 当前服务的配置对象
        /// </summary>
        public ServiceMeta MetaData { get; }

        /// <summary>
        /// 当前服务所使用的提供方对象
        /// </summary>
        public IServiceProvider Provider { get; }

        /// <summary>
        /// 当前服务所在容器对象
        /// </summary>
        public IServiceContainer ServiceContainer => _dependentContext.Container;

        /// <summary>
        /// Provider and MetaData are read from the item once, here, while ServiceContainer is read
        /// from the dependent context on every access.
        /// </summary>
        public ServiceContext(ContainerItem containerItem,
            RoleDependentContext dependentContext, Action<string, MessageLevel> onServiceMessage)
        {
            _containerItem = containerItem;
            Provider = containerItem.Provider;
            MetaData = containerItem.MetaData;
            _dependentContext = dependentContext;
            _onServiceMessage = onServiceMessage;
        }

        /// <summary>
        /// depId names a dependency slot of this service; the result reports whether a matching
        /// role of type T could be supplied.
        /// </summary>
        public IActionResult<T> GetRole<T>(string depId) where T : IRoleInterface
        {
            return _dependentContext.GetRole<T>(depId);
        }

        /// <summary>
        /// 输出消息
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="messageLevel">消息级别</param>
        public void OutputMessage(string message, MessageLevel messageLevel = MessageLevel.Info)
        {
            _onServiceMessage?.Invoke(message, messageLevel);
        }

        /// <summary>
        /// 报告服务状态
        /// </summary>
        /// <param name="status">服务状态</param>
        public void ReportStatus(ServiceState status)
        {
            // Status changes reach the container only through the item, which owns the service
            // state.
            _containerItem.ReportStatus(status);
        }

        /// <summary>
        /// 保存服务配置
        /// </summary>
        /// <returns>返回保存配置操作的结果</returns>
        public IActionResult SaveConfig()
        {
            // Each of these configuration and object calls acts on storage belonging to this
            // service's item, never on another service's.
            return _containerItem.SaveConfig();
        }

        /// <summary>
        /// 重新加载服务配置中属性和字段
        /// </summary>
        /// <returns>返回操作的结果</returns>
        public IActionResult LoadConfig()
        {
            return _containerItem.LoadConfig();
        }

        /// <summary>
        /// 加载指定Key对应的对象
        /// </summary>
        /// <param name="key">Key</param>
        /// <typeparam name="T">对象类型</typeparam>
        /// <returns>返回加载的对象</returns>
        public IActionResult<T> LoadObject<T>(string key)
        {
            return _containerItem.LoadObject<T>(key);
        }

        /// <summary>
        /// 加载指定Key对应的对象，如果key不存在会创建一个新的对象 
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="obj">对象</param>
        /// <typeparam name="T">对象类型</typeparam>
        /// <returns>返回操作结果</returns>
        public IActionResult SaveObject<T>(string key, T obj)
        {
            return _containerItem.SaveObject(key, obj);
        }

        /// <summary>
        /// 将指定Key中保存的对象配置到指定对象中
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="obj">需要填充的对象</param>
        /// <returns>返回操作结果</returns>
        public IActionResult PopulateObject(string key, object obj)
        {
            return _containerItem.PopulateObject(key, obj);
        }
    }
}
