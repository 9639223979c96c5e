using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using DaldeZo.Common.Dto;
using DaldeZo.Common.Material;
using DaldeZo.Common.Model;
using DaldeZo.Common.Protocols;
using DaldeZo.Common.Protocols.C2S;
using DaldeZo.Core;
using SysaLix.Briterio.Utility;
using SysaLix.Common;
using SysaLix.Service;
using Utility;

namespace CentralServerStandIn
{
    /// <summary>
    /// The central server's API (IApiServer) as far as the reviewer calls it, answered from a
    /// results folder: the folder is the lot (its name is the lot id and number), each sub-folder
    /// one inspected board side, named "&lt;sequence&gt;-&lt;A|B|Front|Back&gt;" (other names count
    /// in name order as front sides). A side with inspection.json is finished, with that file's
    /// flaws. Every other operation answers a failed result.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class ApiServerStandIn : IApiServer
    {
        private static readonly Regex SideName = new Regex(@"^(\d+)[-_](A|B|Front|Back)$", RegexOptions.IgnoreCase);

        private readonly DirectoryInfo _folder;

        public ApiServerStandIn(string resultsFolder)
        {
            _folder = new DirectoryInfo(resultsFolder);
        }

        public string LotId => _folder.Name;

        public void Keep()
        {
        }

        private List<BoardSideItemDto> ReadSides()
        {
            var items = new List<BoardSideItemDto>();
            var dirs = _folder.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).ToArray();
            for (var i = 0; i < dirs.Length; i++)
            {
                var match = SideName.Match(dirs[i].Name);
                var side = match.Success && match.Groups[2].Value.StartsWith("B", StringComparison.OrdinalIgnoreCase) ? BoardSide.Back : BoardSide.Front;
                var item = new BoardSideItemDto
                {
                    Id = dirs[i].Name,
                    SequenceNO = match.Success ? int.Parse(match.Groups[1].Value) : i + 1,
                    BoardSide = side,
                    Status = BoardSideStatus.Waiting,
                    LastUpdateTime = dirs[i].CreationTime,
                };
                var inspection = new FileInfo(Path.Combine(dirs[i].FullName, "inspection.json"));
                if (inspection.Exists)
                {
                    var data = new InspectionData();
                    JsonHelper.FromJsonFile(inspection.FullName, data);
                    item.Status = BoardSideStatus.Finished;
                    item.FlawCount = data.Flaws.Count;
                    item.LastUpdateTime = inspection.LastWriteTime;
                }
                items.Add(item);
            }
            return items;
        }

        public ActionResult GetBoardSideListData(out BoardListData list, string lotId, DateTime updateTime, bool full)
        {
            var items = ReadSides();
            list = new BoardListData
            {
                LotId = LotId,
                LotNumber = LotId,
                ResultPath = _folder.FullName,
                LastUpdateTime = items.Count > 0 ? items.Max(d => d.LastUpdateTime) : updateTime,
                // Only what changed since the caller's last list, unless it asks for all or for
                // another lot.
                Items = full || lotId != LotId ? items : items.Where(d => d.LastUpdateTime > updateTime).ToList(),
            };
            return ActionResult.OK;
        }

        public ActionResult GetBoardResultInfo(string id, out BoardResultInfo boardResultInfo)
        {
            boardResultInfo = null;
            var item = ReadSides().FirstOrDefault(d => d.Id == id);
            if (item == null)
                return new ActionResult(-1, "未找到板面 " + id);
            boardResultInfo = new BoardResultInfo
            {
                Id = id,
                Status = item.Status,
                FlawCount = item.FlawCount,
                ResultPath = Path.Combine(_folder.FullName, id),
            };
            return ActionResult.OK;
        }

        public ActionResult GetLotInfo(out string lotId, out string lotName, out string template, out int nextSerialNum)
        {
            var items = ReadSides();
            lotId = LotId;
            lotName = LotId;
            template = "";
            nextSerialNum = items.Count > 0 ? items.Max(d => d.SequenceNO) + 1 : 1;
            return ActionResult.OK;
        }

        private static ActionResult<T> NotServed<T>(string operation) => new ActionResult<T>(-1, NotServed(operation).Message);

        private static ActionResult NotServed(string operation) => new ActionResult(-1, $"中心服务器替身不提供 {operation}");

        public ActionResult GetBoardListData(out List<BoardItemDto> list, string lotId, DateTime updateTime)
        {
            list = null;
            return NotServed(nameof(GetBoardListData));
        }

        public ActionResult<TB_AppStatus> GetCurrentAppStatus() => NotServed<TB_AppStatus>(nameof(GetCurrentAppStatus));

        public ActionResult<TB_Lot> GetCurrentLot() => NotServed<TB_Lot>(nameof(GetCurrentLot));

        public ActionResult<TB_TeamGroup[]> GetTeamGroupList() => NotServed<TB_TeamGroup[]>(nameof(GetTeamGroupList));

        public ActionResult<TB_Lot[]> GetLotList() => NotServed<TB_Lot[]>(nameof(GetLotList));

        public ActionResult SetLot(string lotId) => NotServed(nameof(SetLot));

        public ActionResult<List<MaterialNameItem>> GetMaterialSelectedItems() => NotServed<List<MaterialNameItem>>(nameof(GetMaterialSelectedItems));

        public ActionResult<MaterialNameItem[]> GetMaterialList() => NotServed<MaterialNameItem[]>(nameof(GetMaterialList));

        public ActionResult SetSelectedItems(MaterialNameItem[] items) => NotServed(nameof(SetSelectedItems));

        public ActionResult<List<LogMessage>> GetMessageQueue() => NotServed<List<LogMessage>>(nameof(GetMessageQueue));

        public ActionResult<IAlarmInfo[]> GetAlarmDisplay() => NotServed<IAlarmInfo[]>(nameof(GetAlarmDisplay));

        public ActionResult RestartDetection(string boardSideId) => NotServed(nameof(RestartDetection));

        public ActionResult SpecifyDetection(string boardSideId, MaterialNameItem materialName, SpecifiedRotation specifiedRotation) => NotServed(nameof(SpecifyDetection));

        public ActionResult RestartInspection(string[] boardSideIds, bool clearInspectionParams) => NotServed(nameof(RestartInspection));

        public ActionResult Cancel(string[] boardIds) => NotServed(nameof(Cancel));

        public ActionResult SetHighPriority(string[] boardIds) => NotServed(nameof(SetHighPriority));

        public ActionResult SetNextSequenceNO(int value) => NotServed(nameof(SetNextSequenceNO));

        public ActionResult PeekNextBoardNo(out int seq)
        {
            seq = 0;
            return NotServed(nameof(PeekNextBoardNo));
        }

        public ActionResult SaveMaterialData(string boardSideId, ApplyTo applyTo, MaterialConfigData configData) => NotServed(nameof(SaveMaterialData));
    }
}
