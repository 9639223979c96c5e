/*
 * Base types for service providers. A provider's identity comes from the ServiceProviderAttribute
 * on its concrete class, and the generic variant builds a new component by calling T's
 * parameterless constructor on each request. The attribute's shorter constructors reuse the id as
 * the name and use an empty description.
 */
using SysaLix.Common;
using System;
using System.Reflection;

namespace SysaLix.Service
{
    public abstract class ServiceProvider : IServiceProvider
    {
        protected ServiceProvider()
        {
            // The attribute is read from the runtime type and is declared non-inherited, so a
            // subclass without its own attribute gets a null ProviderInfo.
            ServiceProviderAttribute.TryGetInfo(this, out var info);
            ProviderInfo = info;
        }
        /// <summary>
        /// 创建服务组件实例
        /// </summary>
        /// <param name="containerItem">服务所在的容器中的项</param>
        /// <returns>返回创建的实例</returns>
        public abstract IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem);
        public ServiceProviderInfo ProviderInfo { get; }
    }

    public abstract class ServiceProvider<T> : ServiceProvider where T : IServiceComponent, new()
    {
        /// <summary>
        /// 创建服务组件实例
        /// </summary>
        /// <param name="containerItem">服务所在的容器中的项</param>
        /// <returns>返回创建的实例</returns>
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            try
            {
                // Every call returns a new instance, and a constructor exception becomes a failed
                // result with code -1 instead of propagating.
                return new ActionResult<IServiceComponent>(new T());
            }
            catch (Exception e)
            {
                return new ActionResult<IServiceComponent>(-1, e);
            }
        }
    }

    /// <summary>
    /// Search and Install only pick up provider types that carry this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ServiceProviderAttribute : Attribute
    {
        public ServiceProviderInfo Info { get; }

        public ServiceProviderAttribute(string id, string name, string desc)
        {
            Info = new ServiceProviderInfo(id, name, desc);
        }


        public ServiceProviderAttribute(string id, string name)
        {
            Info = new ServiceProviderInfo(id, name, "");
        }

        public ServiceProviderAttribute(string id)
        {
            Info = new ServiceProviderInfo(id, id, "");
        }

        /// <summary>
        /// 尝试尝试从对象上获取 ServiceProviderInfo
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool TryGetInfo(object obj, out ServiceProviderInfo info)
        {
            var attribute = obj.GetType().GetCustomAttribute<ServiceProviderAttribute>();
            info = attribute?.Info;
            // Returns false, with info null, when the object's own type has no attribute.
            return info != null;
        }
    }
}
