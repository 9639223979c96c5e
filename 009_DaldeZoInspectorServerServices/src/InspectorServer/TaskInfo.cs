/*
 * Copies what one inspection run needs out of an InspectionCommand into getter-only properties
 * when it is constructed, so later reassignments on the command do not reach the task. The service
 * config is kept beside those values, and an enum names the states a task can be in.
 */
using System;
using DaldeZo.Common.Material;
using DaldeZo.Core.Inspector;

namespace DaldeZo.InspectorServer.Services.InspectorServer
{
    /// <summary>
    /// What one inspection task runs on: the command's board, image server, material, parameters
    /// and outbox, with the service's config.
    /// </summary>
    internal sealed class TaskInfo
    {
        public TaskInfo(InspectionCommand command, InspectorServerConfig config)
        {
            TaskId = command.TaskId;
            BoardId = command.BoardId;
            BoardNO = command.BoardNO;
            ImageServerUri = command.ImageServerUri;
            MaterialName = command.MaterialNameItem;
            Params = command.ParamSet;
            // The command carries the outbox rectangle and its angle in two fields; they are
            // joined here into the one Utility.OutBox the task uses.
            FullOutbox = new Utility.OutBox { ROI = command.FullOutbox, Angle = command.OutboxAngle };
            ResultPath = command.ResultPath;
            Config = config;
        }

        public Guid TaskId { get; }
        public string BoardId { get; }
        public string BoardNO { get; }
        public string ImageServerUri { get; }
        public MaterialNameItem MaterialName { get; }
        public ParamSet Params { get; }
        public Utility.OutBox FullOutbox { get; }
        public string ResultPath { get; }
        public InspectorServerConfig Config { get; }
    }

    internal enum InspectionTaskStatus
    {
        Pending,
        Processing,
        Idle,
        Cancelled,
        Error,
    }
}
