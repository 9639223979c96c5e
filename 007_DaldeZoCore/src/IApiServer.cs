/*
 * Declares the WCF service contract through which clients query boards, lots, materials, log
 * messages and alarms, and drive detection, inspection and board sequence numbering. Every member
 * is an operation. Most return an ActionResult, either bare with the data handed back through out
 * parameters, or generic with the data as its type argument. The C2S alias selects the protocol
 * types used by the board-side list and result-info calls.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using SysaLix.Briterio.SDK;
using SysaLix.Common;
using DaldeZo.Common.Model;
using DaldeZo.Common.Material;
using DaldeZo.Common.Protocols;
using SysaLix.Service;
using C2S = DaldeZo.Common.Protocols.C2S;
using Utility;

namespace DaldeZo.Core
{
    [ServiceContract]
    public interface IApiServer
    {
        [OperationContract]
        void Keep();

        /// <summary>
        /// Both board list queries take a lot ID and a DateTime. The side variant returns one
        /// C2S.BoardListData object rather than a list and adds a full flag.
        /// </summary>
        [OperationContract]
        ActionResult GetBoardListData(out List<BoardItemDto> list, string lotId, DateTime updateTime);

        [OperationContract]
        ActionResult GetBoardSideListData(out C2S.BoardListData list, string lotId, DateTime updateTime, bool full);

        [OperationContract]
        ActionResult GetBoardResultInfo(string id, out C2S.BoardResultInfo boardResultInfo);

        /// <summary>
        /// Returns the lot ID, name, template and next serial number together through four out
        /// parameters in a single call.
        /// </summary>
        [OperationContract]
        ActionResult GetLotInfo(out string lotId, out string lotName,out string template, out int nextSerialNum);

        [OperationContract]
        ActionResult<TB_AppStatus> GetCurrentAppStatus();

        [OperationContract]
        ActionResult<TB_Lot> GetCurrentLot();

        [OperationContract]
        ActionResult<TB_TeamGroup[]> GetTeamGroupList();

        [OperationContract]
        ActionResult<TB_Lot[]> GetLotList();

        [OperationContract]
        ActionResult SetLot(string lotId);

        [OperationContract]
        ActionResult<List<MaterialNameItem>> GetMaterialSelectedItems();

        [OperationContract]
        ActionResult<MaterialNameItem[]> GetMaterialList();

        [OperationContract]
        ActionResult SetSelectedItems(MaterialNameItem[] items);

        [OperationContract]
        ActionResult<List<LogMessage>> GetMessageQueue();

        [OperationContract]
        ActionResult<IAlarmInfo[]> GetAlarmDisplay();

        [OperationContract]
        ActionResult RestartDetection(string boardSideId);

        [OperationContract]
        ActionResult SpecifyDetection(string boardSideId, MaterialNameItem materialName, SpecifiedRotation specifiedRotation);

        /// <summary>
        /// The operations below take arrays of IDs, so one call can act on several boards or sides.
        /// RestartInspection also says whether inspection parameters are cleared.
        /// </summary>
        [OperationContract]
        ActionResult RestartInspection(string[] boardSideIds, bool clearInspectionParams);

        [OperationContract]
        ActionResult Cancel(string[] boardIds);

        [OperationContract]
        ActionResult SetHighPriority(string[] boardIds);

        /// <summary>
        /// SetNextSequenceNO writes the next number, and PeekNextBoardNo reads a number back
        /// through an out parameter.
        /// </summary>
        [OperationContract]
        ActionResult SetNextSequenceNO(int value);

        [OperationContract]
        ActionResult PeekNextBoardNo(out int seq);

        /// <summary>
        /// MaterialConfigData is fully qualified here; the DaldeZo.Common.Material namespace is
        /// also imported at the top of this file.
        /// </summary>
        [OperationContract]
        ActionResult SaveMaterialData(string boardSideId, ApplyTo applyTo, DaldeZo.Common.Material.MaterialConfigData configData);

    }
}
