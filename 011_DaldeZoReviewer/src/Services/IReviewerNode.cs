using System;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services
{
    /// <summary>
    /// 在线确认节点: the reviewer's link to the central server's message bus.
    /// </summary>
    internal interface IReviewerNode : IRoleInterface
    {
        bool Connected { get; }
        string HostName { get; }
        string NodeName { get; }
        event EventHandler StatusChanged;
    }
}
