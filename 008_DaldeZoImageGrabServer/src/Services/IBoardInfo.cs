/*
 * Identifies a board image by its id and its start and end times.
 */
using System;

namespace DaldeZo.ImageGrabServer.Services
{
    /// <summary>
    /// 板卡信息：一个板面图像（采集中或已保存的文件夹）
    /// </summary>
    interface IBoardInfo
    {
        string Id { get; }

        DateTime StartTime { get; }

        DateTime EndTime { get; }
    }
}
