/*
 * Declares the central server's API as the reviewer calls it: a readiness flag, Keep, and three
 * queries for a lot's board side list, one board's result and the current lot. Each query reports
 * success as an ActionResult and hands its data back through out parameters.
 */
using System;
using DaldeZo.Common.Protocols.C2S;
using SysaLix.Common;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.CentralProxy
{
    /// <summary>
    /// 主控API代理: the central server's API as the reviewer calls it.
    /// </summary>
    internal interface ICentralProxyService : IRoleInterface, IConfigurable
    {
        bool IsReady { get; }
        void Keep();
        ActionResult GetBoardSideListData(out BoardListData list, string lotId, DateTime updateTime, bool full);
        ActionResult GetBoardResultInfo(string id, out BoardResultInfo boardResultInfo);
        ActionResult GetLotInfo(out string lotId, out string lotName, out string template, out int nextSerialNum);
    }
}
