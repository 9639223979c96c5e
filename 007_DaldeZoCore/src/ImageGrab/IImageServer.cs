/*
 * WCF contract for an image server that starts and stops grabbing, finds a board ID by trigger
 * time range, and loads that board with an outbox and angle. LoadBoard reports the total block
 * count. PopGrid then returns one block per call together with an isFinished flag, and GetStatus
 * gives the total and queued block counts. GetUri has no OperationContract, so it is not exposed
 * over the service.
 */
using System;
using SysaLix.Common;
using System.ServiceModel;
using DaldeZo.Common.Dto;
using System.Drawing;

namespace DaldeZo.Core.ImageGrab
{
    [ServiceContract]
    public interface IImageServer
    {
        string GetUri();

        [OperationContract]
        void Keep();
        
        [OperationContract]
        ActionResult StartGrab();

        [OperationContract]
        ActionResult StopGrab();

        [OperationContract]
        ActionResult GetThumbnail(string boardId, out byte[] jpegData);

        [OperationContract]
        ActionResult GetThumbnailUncPath(string boardId, out string thumbnailFilePath);

        /// <summary>
        /// 查询时间范围内有无板
        /// </summary>
        /// <param name="triggerStartTime">开始时间</param>
        /// <param name="triggerEndTime">结束时间</param>
        [OperationContract]
        ActionResult QueryBoardId(DateTime triggerStartTime, DateTime triggerEndTime, out string boardId);

        [OperationContract]
        ActionResult LoadBoard(string boardId, Rectangle outbox, float angle, out int totalBlocks);

        [OperationContract]
        ActionResult CancelLoadBoard(string boardId);

        [OperationContract]
        ActionResult PopGrid(string boardId, out ImageServerBlock grid, out bool isFinished);

        [OperationContract]
        ActionResult GetStatus(string boardId, out int totalBlocks, out int queueLen);

    }
}
