/*
 * Shortcuts on IServiceManager that forward each call to its Container. Every call returns the
 * container's result without changes.
 */
using SysaLix.Common;
using SysaLix.Service.Storage;
using System.Collections.Generic;
using System.ComponentModel.Design;



namespace SysaLix.Service
{
    public static class ServiceExtensions
    {
        /// <summary>
        /// 从配置恢复服务
        /// </summary>
        public static IActionResult Restore(this IServiceManager manager)
        {
            return manager.Container.Restore();
        }

        /// <summary>
        /// 创建一个新的服务
        /// </summary>
        /// <returns>返回创建的服务</returns>
        public static IActionResult CreateService(this IServiceManager manager, string providerId, string name,
            string remark)
        {
            // The result is typed as plain IActionResult, so callers that need the created item
            // should call the container directly.
            return manager.Container.CreateService(providerId, name, remark);
        }

        /// <summary>
        /// 删除服务
        /// </summary>
        /// <param name="serviceId">服务Id</param>
        /// <returns>返回操作结果</returns>
        public static IActionResult Remove(this IServiceManager manager, string serviceId)
        {
            return manager.Container.Remove(serviceId);
        }


        public static bool TryGetService(this IServiceManager manager, string id, out ContainerItem container)
        {
            var containerResult = manager.Container.GetService(id);
            // container is assigned even when the lookup fails, so check the return value before
            // using it.
            container = containerResult.Data;
            return containerResult.Success;
        }
    }
}
