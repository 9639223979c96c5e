/*
 * Event data for mapping a type name to a Type: handlers read Name, may assign Type, and call
 * Cancel to flag that later handlers should be skipped.
 */
using SysaLix.Briterio.SDK.Project;
using System;

namespace SysaLix.Briterio.Project
{
    public class ResolveProjectTypeEventArgs : EventArgs
    {
        /// <summary>
        /// 类型名
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// 对应类型
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// 是否已经取消向其余处理方法触发该类型解析事件
        /// </summary>
        public bool Canceled { get; private set; }

        public ResolveProjectTypeEventArgs(string metaName)
        {
            this.Name = metaName;
        }

        /// <summary>
        /// 取消向其余处理方法触发该类型解析事件
        /// </summary>
        public void Cancel()
        {
            // Nothing clears this flag, so a cancel is final for this instance.
            this.Canceled = true;
        }
    }
}
