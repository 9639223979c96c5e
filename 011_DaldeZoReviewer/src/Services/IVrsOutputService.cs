using System;
using DaldeZo.Reviewer.Core;
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services
{
    /// <summary>
    /// VRS输出: hands a committed board side's final flaws to the VRS station.
    /// </summary>
    internal interface IVrsOutput
    {
        /// <summary>
        /// Queues the side; the callback runs once its export has finished or failed, with the
        /// side's VrsStatus already set.
        /// </summary>
        ActionResultValue AddTask(BoardSideContext boardSideContext, Action<ActionResultValue> callback);
    }

    internal interface IVrsOutputService : IVrsOutput, IRoleInterface
    {
    }
}
