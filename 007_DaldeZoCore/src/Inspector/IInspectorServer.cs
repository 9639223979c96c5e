/*
 * WCF contract for an inspector. A command starts a task, and the task's block results are taken
 * one per PopResult call, keyed by the task Guid, along with an isFinished flag. Each block can be
 * acknowledged by its ID through Confirm. Status and Cancel use the same task IDs. Name has no
 * OperationContract, so it is not exposed remotely.
 */
using System;
using System.ServiceModel;
using DaldeZo.Common.Dto;
using SysaLix.Common;

namespace DaldeZo.Core.Inspector
{
    [ServiceContract]
    public interface IInspectorServer
    {
        string Name { get; }

        [OperationContract]
        ActionResult GetBuildTime(out string buildTime);

        [OperationContract]
        void Keep();

        [OperationContract]
        ActionResult GetTaskStatus(Guid taskId, out InspectionInfo status);

        [OperationContract]
        ActionResult StartInspect(InspectionCommand command);

        [OperationContract]
        ActionResult PopResult(Guid taskId, out BlockResult blockResult, out bool isFinished);

        /// <summary>
        /// 许发送了检测结果，会话看到确认信息。
        /// </summary>
        [OperationContract]
        ActionResult Confirm(Guid taskId, string blockId);

        [OperationContract]
        ActionResult Cancel(Guid taskId);

        [OperationContract]
        ActionResult Clear();

        [OperationContract]
        ActionResult ExportFlawCadImage(ExportFlawCadImageCommand command);

        [OperationContract]
        ActionResult Update();

    }
}
