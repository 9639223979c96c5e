/*
 * Starts and stops the services held by the container and reports failures through Error and
 * Message events. AutoStart walks the items in container order and skips manual, disabled, running
 * and faulted ones. For each remaining item it asks the default sequence resolver for the services
 * it depends on, starts those in order, and then starts the item itself.
 */
using SysaLix.Common;
using SysaLix.Service.Runtime;
using System;
using System.Collections.Generic;


namespace SysaLix.Service
{
    public class ServiceManager : IServiceManager
    {
        public IServiceContainer Container { get; }
        public IServiceRegistry Registry { get; }
        public IServiceDataStorage DataStorage { get; }
        public IServiceMetaStorage MetaStorage { get; }

        public ServiceManager(IServiceContainer container,
            IServiceRegistry registry,
            IServiceDataStorage dataStorage,
            IServiceMetaStorage metaStorage)
        {
            Container = container;
            Registry = registry;
            DataStorage = dataStorage;
            MetaStorage = metaStorage;
        }

        /// <summary>
        /// 自动安装和启动配置的服务
        /// </summary>
        public IActionResult AutoStart()
        {
            // Failures are collected, not raised, so one failure never stops the loop; the
            // returned result only says that some starts failed.
            List<IActionResult> errorResults = new List<IActionResult>();
            foreach (var containerItem in Container.Items)
            {
                var startType = containerItem.MetaData.StartType;
                if (startType == StartType.Manual || startType == StartType.Disable)
                {
                    continue;
                }

                // Skipping Running also covers items already started as another item's dependency
                // earlier in this loop.
                if (containerItem.Status == ServiceState.Running || containerItem.Status == ServiceState.Error)
                {
                    continue;
                }

                // If no start order can be resolved, nothing is started for this item, including
                // the item itself.
                var startResult = SequenceResolverResolver.Default.GetSequence(containerItem);
                //1. 获取启动顺序
                if (!startResult.Success)
                {
                   //提示错误
                    errorResults.Add(startResult);
                    OnError(SequenceResolverResolver.Default, startResult);
                    continue;
                }

                //2. 按照顺序启动服务
                foreach (var item in startResult.Data)
                {
                    // A failed dependency does not stop the remaining dependencies or the item
                    // itself from being started.
                    var result = item.Start();
                    if (!result.Success)
                    {
                        errorResults.Add(result);
                        OnError(item, result);
                    }
                }

                //3. 启动自己
                var temp = containerItem.Start();
                if (!temp.Success)
                {
                    errorResults.Add(temp);
                }
            }

            if (errorResults.Count >= 1)
            {
                return new ActionResult(-1, "部分服务启动失败");
            }

            return ActionResult.OK;
        }

        /// <summary>
        /// 停止所有服务
        /// </summary>
        public void StopAll()
        {
            // Only Running items are stopped, in container order without dependency sequencing,
            // and their Stop results are ignored.
            foreach (var item in Container.Items)
            {
                if (item.Status == ServiceState.Running)
                {
                    item.Stop();
                }
            }
        }

        protected virtual void OnError(object source, IActionResult e)
        {
            // Only ContainerItem sources produce a log message; resolver failures reach listeners
            // only through Error.
            if (source is ContainerItem item)
            {
                OnMessage(new LogMessage(item.Name, item.Name + ":" + e.Message, MessageLevel.Error));
            }

            Error?.Invoke(this, e);
        }

        protected virtual void OnMessage(LogMessage e)
        {
            Message?.Invoke(this, e);
        }

        public event EventHandler<IActionResult> Error;
        public event EventHandler<LogMessage> Message;
    }
}
