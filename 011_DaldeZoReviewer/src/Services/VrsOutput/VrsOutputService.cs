/*
 * Exports committed board sides for the VRS station, one at a time, on the service thread. AddTask
 * marks a side Waiting and queues it with its callback. DoWork first needs the material library
 * role. It then takes each task, exports it, sets Finished or Error, logs failures, runs the
 * callback and disposes the side. Export loads the layer's CAD thumbnail and saves it as a JPEG.
 * It also writes the side's NG flaw positions, in nanometres with Y flipped, as a JSON .vrs file
 * in <OutputPath>/<lot>/<sequence>.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using DaldeZo.Common.Dto;
using DaldeZo.Reviewer.Core;
using Newtonsoft.Json;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.VrsOutput
{
    /// <summary>
    /// VRS输出服务: writes each committed board side's NG flaws as a .vrs file, with the CAD
    /// thumbnail as the CAM image beside it, one side after the other.
    /// </summary>
    internal sealed class VrsOutputService : ServiceComponentBase, IConfigurable, IVrsOutputService
    {
        /// <summary>
        /// Unbounded queue shared by the AddTask callers and the single DoWork consumer.
        /// </summary>
        private readonly BlockingCollection<(BoardSideContext Context, Action<ActionResultValue> Callback)> _tasks =
            new BlockingCollection<(BoardSideContext, Action<ActionResultValue>)>();

        private IMaterialLib4 _materialLib;
        private ServiceContext _context;

        public ContainerItem ContainerItem { get; }

        public VrsOutputServiceConfig Config { get; } = new VrsOutputServiceConfig();

        public VrsOutputService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = new[]
            {
                new RoleDependent("0", "IMaterialLib", "IMaterialLib", typeof(IMaterialLib4))
            };
            RoleInterfaces = new[] { typeof(IVrsOutputService) };
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            // Without the material library, DoWork returns at once and AddTask keeps refusing.
            var role = context.GetRole<IMaterialLib4>("0");
            if (!role.Success)
                return role;
            _materialLib = role.Data;
            // Set only after the role is resolved; AddTask uses it as the running flag.
            _context = context;
            context.ReportStatus(ServiceState.Running);
            try
            {
                // Blocks until a task arrives; cancellation ends the wait with
                // OperationCanceledException, which is caught below.
                foreach (var task in _tasks.GetConsumingEnumerable(cancellationToken))
                {
                    var result = Export(task.Context);
                    task.Context.VrsStatus = result.Success ? VrsExportStatus.Finished : VrsExportStatus.Error;
                    if (!result.Success)
                        context.OutputMessage($"VRS输出失败 {task.Context.Id}: {result.Message}", MessageLevel.Error);
                    // The callback sees VrsStatus already set. The side is disposed right after
                    // the callback returns, so the callback must not keep using it.
                    task.Callback?.Invoke(result);
                    // The view model left the side to this service when the task was taken.
                    task.Context.Dispose();
                }
            }
            catch (OperationCanceledException)
            {
            }
            // From here on, AddTask refuses new sides again.
            _context = null;
            return ActionResult.OK;
        }

        public ActionResultValue AddTask(BoardSideContext boardSideContext, Action<ActionResultValue> callback)
        {
            // Refused before DoWork has resolved its dependency and after DoWork ends; in that
            // case the side's status is left untouched.
            if (_context == null)
                return ActionResultValue.CreateFault(-1, "VRS输出服务未运行");
            boardSideContext.VrsStatus = VrsExportStatus.Waiting;
            _tasks.Add((boardSideContext, callback));
            return ActionResultValue.OK;
        }

        private ActionResultValue Export(BoardSideContext side)
        {
            side.VrsStatus = VrsExportStatus.Exporting;
            try
            {
                var detection = side.DetectionData;
                // A missing config file or thumbnail fails the export before any folder is made.
                var thumbnail = _materialLib.LoadCadThumbnail(detection.MaterialName, detection.LayerName);
                if (!thumbnail.Success)
                    return new ActionResultValue(thumbnail);

                // CreateDirectory also succeeds when the folder already exists, so exporting a
                // side again overwrites its files.
                var folder = Directory.CreateDirectory(Path.Combine(Config.OutputPath, side.LotNumber ?? "", side.SequenceNO.ToString()));
                var letter = side.BoardSide == BoardSide.Front ? "A" : "B";
                using (var cad = thumbnail.Data)
                {
                    // The thumbnail is a tenth of the CAD image the flaws' positions refer to.
                    var height = cad.Height * 10f;
                    var vrs = new ExportVrs { PixelSize = detection.PixelSize };
                    // Only NG flaws are written; a side without a flaw list gives an empty Defects
                    // list.
                    foreach (var flaw in side.Flaws?.Where(d => d.ResultType == ResultType.NG) ?? Enumerable.Empty<FlawItemContext>())
                    {
                        var pos = flaw.FlawItem.GlobalCADPos;
                        // Example: a PixelSize of 5 µm and a thumbnail 800 high give a height of
                        // 8000. A flaw at (1000, 2000) then becomes X = 1000 × 5 × 1000 =
                        // 5,000,000 nm and Y = (8000 − 2000) × 5 × 1000 = 30,000,000 nm.
                        vrs.Defects.Add(new VrsDefect { X = pos.X * detection.PixelSize * 1000, Y = (height - pos.Y) * detection.PixelSize * 1000 });
                    }
                    using (var bgr = cad.Convert(PixelFormatInfo.BGR_8U))
                    using (var bmp = bgr.ToBitmap())
                        bmp.Save(Path.Combine(folder.FullName, $"{letter}_thumbnail_CAM.jpg"), ImageFormat.Jpeg);
                    File.WriteAllText(Path.Combine(folder.FullName, $"{letter}{side.SequenceNO}.vrs"), JsonConvert.SerializeObject(vrs));
                }
                return ActionResultValue.OK;
            }
            catch (Exception ex)
            {
                // Any exception becomes a fault result, which DoWork turns into the Error status
                // and a log line.
                return ActionResultValue.CreateFault(-1, ex);
            }
        }

        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData() => ActionResult.OK;
    }
}
