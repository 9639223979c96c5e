/*
 * Runs one board inspection from start to finish. It connects to the task's image server and loads
 * the material context. Several puller threads then pop grid blocks, read and decode their images
 * from FTP or a local file, attach the CAD block and queue them on the inspector. The inspector's
 * Processed event turns each finished block into a BlockResult with flaw items, saves image and
 * mask files when needed, and drops the result in a bag that callers drain through PopResult. In
 * debug mode, popped results wait for Confirm, and any left unconfirmed are queued again before
 * the task reports finished.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using FluentFTP;
using DaldeZo.Common;
using DaldeZo.Common.Dto;
using DaldeZo.Core.ImageGrab;
using DaldeZo.InspectorServer.Services.MaterialLib;
using DaldeZo.Network.WCF;
using SysaLix.Briterio;
using SysaLix.Briterio.Extensions.Lz4Compressor;
using SysaLix.Briterio.IO.Compression;
using SysaLix.Briterio.Network;
using SysaLix.Briterio.Threading;
using SysaLix.Briterio.Utility;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using SysaLix.Log;
using SysaLix.Service;

namespace DaldeZo.InspectorServer.Services.InspectorServer
{
    internal sealed class InspectionTask : IDisposable
    {
        /// <summary>
        /// Started by StartAndWaitPushFinished. The Cancel call and the Error or Cancelled status
        /// stop it, so TimeElapsed freezes at that point.
        /// </summary>
        private readonly Stopwatch _sw = new Stopwatch();
        private readonly SysaLix.Service.ServiceContext _serviceContext;

        //私有变量
        private int _blockFromImageServerCount = 0;
        /// <summary>
        /// Updated with Interlocked from the Processed handler, which can run on several inspector
        /// threads at once.
        /// </summary>
        private int _totalFlaws = 0;
        private int _suspectedFlaws = 0;

        //线程安全容器
        private readonly ConcurrentBag<BlockResult> _result = new ConcurrentBag<BlockResult>();
        /// <summary>
        /// Holds results popped in debug mode, keyed by block id, until Confirm removes them.
        /// Whatever is left once everything else is done goes back into _result.
        /// </summary>
        private readonly ConcurrentDictionary<string, BlockResult> _resultNeedConfirm = new ConcurrentDictionary<string, BlockResult>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        //状态控制变量
        private InspectionTaskStatus _inspectionTaskStatus = InspectionTaskStatus.Pending;
        /// <summary>
        /// Together with _resultPopped and _blockFromImageServerCount, this decides when
        /// GetIsFinished returns true.
        /// </summary>
        private int _blocksProcessed;
        private int _resultPopped;

        //容器对象
        private readonly IMaterialLib2 _materialLib;
        private readonly BlockContextInspector _inspector;
        private MaterialContext _material;
        /// <summary>
        /// While the inspector queue holds more than this many blocks, pullers wait 200 ms and
        /// check again instead of popping.
        /// </summary>
        private readonly int _maxQueueLength = 500;
        private int _retryCount = 0;

        //图像服务器对象
        private IImageServer _imageServer;
        /// <summary>
        /// Set only after every puller has returned; until then GetIsFinished stays false, even if
        /// all counts match.
        /// </summary>
        private bool _addFinished;

        public Guid TaskId { get; }
        public TaskInfo TaskInfo { get; }
        public string BoardId { get; }
        public string BoardNO { get; }
        public int TotalFlaws => _totalFlaws;
        public int SuspectedFlaws => _suspectedFlaws;
        public int BlockPulledCount => _blockFromImageServerCount;
        public int BlocksProcessed => _blocksProcessed;
        public int ResultPopped => _resultPopped;
        public InspectionTaskStatus InspectionTaskStatus
        {
            get => _inspectionTaskStatus;
            // Entering Error or Cancelled stops the stopwatch; other states leave it running.
            private set
            {
                _inspectionTaskStatus = value;
                if (value == InspectionTaskStatus.Error || value == InspectionTaskStatus.Cancelled)
                    _sw.Stop();
            }
        }
        public TimeSpan TimeElapsed => _sw.Elapsed;
        public bool HasError { get; private set; } = false;

        public InspectionTask(ServiceContext serviceContext, IMaterialLib2 materialLib, TaskInfo taskInfo, BlockContextInspector inspector)
        {
            BoardId = taskInfo.BoardId;
            BoardNO = taskInfo.BoardNO;
            TaskId = taskInfo.TaskId;
            _serviceContext = serviceContext;
            _materialLib = materialLib;
            TaskInfo = taskInfo;
            _inspector = inspector;
            // The handler drops events whose TaskId differs, so only this task's blocks are
            // counted; Dispose removes the subscription.
            _inspector.Processed += BlockProcessed;
        }

        /// <summary>
        /// Blocks the caller until pulling ends, not until results are popped. Any state other than
        /// Pending is refused, so a task instance runs only once.
        /// </summary>
        public ActionResult StartAndWaitPushFinished()
        {
            try
            {
                if (InspectionTaskStatus != InspectionTaskStatus.Pending)
                    return new ActionResult(-1, "状态不正确");

                InspectionTaskStatus = InspectionTaskStatus.Processing;
                _sw.Restart();
                _serviceContext.OutputMessage($"开始检测->{TaskInfo.MaterialName.FullName}", MessageLevel.Important);
                _serviceContext.OutputMessage($"使用采图节点->{TaskInfo.ImageServerUri}");
                _serviceContext.OutputMessage($"结果输出路径->{TaskInfo.ResultPath}");
                // The client is disposed when this block ends, which is after every puller has
                // returned.
                using (var proxy = new Client<IImageServer>())
                {
                    var actionResult_connect = proxy.Connect(TaskInfo.ImageServerUri);
                    if (!actionResult_connect.Success)
                    {
                        InspectionTaskStatus = InspectionTaskStatus.Error;
                        return actionResult_connect;
                    }

                    if (proxy.Proxy == null)
                    {
                        InspectionTaskStatus = InspectionTaskStatus.Error;
                        return new ActionResult(-1, "IImageServer Error");
                    }

                    _imageServer = proxy.Proxy;
                    _imageServer.Keep();

                    ActionResult<MaterialContext> actionResult_material =
                        _materialLib.GetMaterialContext(TaskInfo.MaterialName);
                    if (!actionResult_material.Success)
                    {
                        InspectionTaskStatus = InspectionTaskStatus.Error;
                        return actionResult_material;
                    }
                    _material = actionResult_material.Data;

                    try
                    {
                        // Starts PopImageThreads pullers, or 2 when that setting is null, and
                        // waits for all of them. A puller returns on cancellation, on an empty
                        // block flagged finished, or on an exception.
                        var popTasks =
                            TaskHelper.RunTasks(TaskInfo.Config.PopImageThreads ?? 2, GetImageServerBlock, true);
                        TaskHelper.WaitAll(popTasks);
                        _addFinished = true;
                        // Idle here means only that pulling has ended; processed results may still
                        // be waiting in the inspector or the bag.
                        InspectionTaskStatus = _cts.IsCancellationRequested
                            ? InspectionTaskStatus.Cancelled
                            : InspectionTaskStatus.Idle;
                        if (_blockFromImageServerCount > 0)
                        {
                            _serviceContext.OutputMessage(
                                $"获取分块数->{_blockFromImageServerCount} | 耗时{TimeElapsed.TotalSeconds:F1}s");
                        }
                        else
                        {
                            _serviceContext.OutputMessage($"未执行检测", MessageLevel.Warning);
                        }

                        if (_cts.IsCancellationRequested)
                        {
                            _serviceContext.OutputMessage($"取消检测", MessageLevel.Important);
                        }

                        return ActionResult.OK;
                    }
                    catch (Exception ex)
                    {
                        _serviceContext.OutputMessage($"检测错误->{ex.Message}", MessageLevel.Warning);
                        return new ActionResult(-1, ex.Message, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                InspectionTaskStatus = InspectionTaskStatus.Error;
                return new ActionResult(-1, ex.Message, ex);
            }
        }

        /// <summary>
        /// Puller loop run on each pop thread. It pulls blocks, fills in image bytes, the decoded
        /// image and CAD data, then hands each block to the inspector.
        /// </summary>
        private void GetImageServerBlock()
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    if (_inspector.QueueLength > _maxQueueLength)
                    {
                        Thread.Sleep(200);
                        continue;
                    }

                    // A failed pop is logged and retried after 200 ms.
                    var actionResult = _imageServer.PopGrid(BoardId, out ImageServerBlock block, out var isFinished);
                    if (!actionResult.Success)
                    {
                        _serviceContext.OutputMessage($"PopImagesError->{actionResult.Message}");
                        // Only cancellation or an exception ends the loop.
                        Thread.Sleep(200);
                        continue;
                    }

                    // An empty block without isFinished means nothing is ready yet, so the loop
                    // polls again without sleeping.
                    if (!block.HasContent)
                    {
                        if (isFinished)
                            break;
                        continue;
                    }

                    // The count goes up before the image is read. For that reason, every pulled
                    // block is passed on even when reading fails, so that the processed count can
                    // still reach it.
                    Interlocked.Increment(ref _blockFromImageServerCount);
                    var blockContext = new BlockContext(TaskId, block, TaskInfo.Params, TaskInfo.FullOutbox,
                        _cts.Token);
                    blockContext.DrillParams = _material.DrillParam;
                    blockContext.DrillCount = _material.DrillCount;
                    var result = blockContext.BlockContextResult;
                    try
                    {
                        if (block.ImageFilePath.StartsWith("ftp", StringComparison.OrdinalIgnoreCase))
                        {
                            // Backslashes are turned into slashes before parsing. The path is then
                            // unescaped so that percent-encoded characters reach the FTP server in
                            // their plain form.
                            var uri = new Uri(block.ImageFilePath.Replace("\\", "/"), UriKind.Absolute);
                            using var client = new FtpClient(uri.Host, uri.Port);
                            client.Credentials = new System.Net.NetworkCredential("<ftp-user>", "<ftp-password>");
                            client.Connect();
                            using (var stream = client.OpenRead(Uri.UnescapeDataString(uri.PathAndQuery), FtpDataType.Binary,
                                       0, true))
                            {
                                // SampleJpeg keeps the raw file bytes, still encrypted for .bic
                                // files; BlockProcessed later writes these bytes out unchanged.
                                blockContext.SampleJpeg =
                                    StreamHelper.ReadToEnd(stream);
                            }

                            // Files ending in .bic, checked case-sensitively, are decrypted
                            // through CryptoStreamHelper before decoding; other files are decoded
                            // directly.
                            using var stream1 = block.ImageFilePath.EndsWith(".bic")
                                ? CryptoStreamHelper.From(blockContext.SampleJpeg, CryptoTransform.Instance)
                                : new MemoryStream(blockContext.SampleJpeg);
                            // The decoded bitmap is cloned into SampleDib, so the bitmap and
                            // streams can be disposed at the end of this scope.
                            using var sampleBmp = (Bitmap)System.Drawing.Image.FromStream(stream1);
                            using (var adapter = sampleBmp.CreateAdapter())
                                blockContext.SampleDib = adapter.CloneData();
                        }
                        else
                        {
                            // A missing or blank local path skips the CAD lookup and the
                            // inspector. Calling BlockProcessed directly still counts the block as
                            // processed and puts its error result in the bag.
                            if (string.IsNullOrWhiteSpace(block.ImageFilePath) || !File.Exists(block.ImageFilePath))
                            {
                                result.SetError("ImageFilePath Error");
                                // The block skips the inspector and goes straight to its result.
                                BlockProcessed(_inspector, blockContext);
                                continue;
                            }

                            using (var stream = new FileStream(block.ImageFilePath, FileMode.Open, FileAccess.Read,
                                       FileShare.Read))
                            {
                                blockContext.SampleJpeg =
                                    StreamHelper.ReadToEnd(stream);
                            }

                            using var stream1 = block.ImageFilePath.EndsWith(".bic")
                                ? CryptoStreamHelper.From(blockContext.SampleJpeg, CryptoTransform.Instance)
                                : new MemoryStream(blockContext.SampleJpeg);
                            using var sampleBmp = (Bitmap)System.Drawing.Image.FromStream(stream1);
                            using (var adapter = sampleBmp.CreateAdapter())
                                blockContext.SampleDib = adapter.CloneData();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read error is recorded on the result, and the block still goes on to
                        // the CAD lookup and the inspector.
                        result.SetError("ReadImageError", ex);
                    }


                    // The CAD region is chosen from the sample outbox, the parameter set and the
                    // grid block. On failure the error goes on the result, and the block is still
                    // queued.
                    var blockCadResult = _material.GetCadBlock(blockContext.SampleOutbox, blockContext.ParamSet, blockContext.ImageServerBlock,
                        out var cadBlockData);

                    if (blockCadResult.Success)
                    {
                        blockContext.CadBlockData = cadBlockData;
                    }
                    else
                    {
                        result.SetError("GetCadBlockError->" + blockCadResult.Message, blockCadResult.Exception);
                    }

                    // In debug mode, the whole block context is saved as a zip named by block id;
                    // BlockProcessed deletes it later if the inspection had no error.
                    if (TaskInfo.Params.EnableDebug)
                    {
                        blockContext.SaveToFile(
                            Path.Combine(this.TaskInfo.ResultPath, blockContext.ImageServerBlock.GetNewId() + ".zip"),
                            this.TaskInfo.BoardId, this.TaskInfo.BoardNO, this.TaskInfo.MaterialName.FullName);
                    }

                    // From here the inspector owns the block and raises Processed when it is done.
                    _inspector.Add(blockContext, _cts.Token);
                }
                catch (Exception ex)
                {
                    _serviceContext.OutputMessage($"拉取分块错误->{ex.Message}", MessageLevel.Important);
                    return;
                }
            }
        }

        /// <summary>
        /// Handles the inspector's Processed event and turns one finished block into a BlockResult
        /// in the bag. The block context is disposed here once its data has been copied out.
        /// </summary>
        private void BlockProcessed(object sender, BlockContext e)
        {
            try
            {
                if (e.TaskId != TaskId)
                    return;
                using (e)
                {
                    var result = e.BlockContextResult;
                    // HasError is never reset, so one failed block marks the whole task.
                    if (result.HasError)
                        this.HasError = true;
                    // Only the count of suspected flaws is kept; the confirmed flaws are copied
                    // one by one below.
                    var blockResult =
                        new BlockResult(e.ImageServerBlock)
                        {
                            RepositionMatch = result.RepositionMatch,
                            BlockInCAD = result.BlockInCad,
                            SuspectedFlawCount = result.SuspectedFlawList.Length,
                            HasError = result.HasError,
                            ErrorMessage = result.ErrorMessage,
                        };

                    if (blockResult.HasError)
                        _serviceContext.OutputMessage(
                            $"BlockError->{blockResult.GetNewId()} | {blockResult.ErrorMessage}");

                    foreach (var flaw in result.FlawList)
                    {
                        // Every flaw becomes a FlawItem carrying global, sample, CAD and in-block
                        // positions, the block's base position as BlockId, and BelongTo cast to
                        // ObjectType.
                        var globalPoint = new PointF(flaw.GlobalX, flaw.GlobalY);
                        var samplePoint = new PointF(flaw.SampleX, flaw.SampleY);
                        var blockPos = result.BasePos;

                        var flawItem = new FlawItem()
                        {
                            FlawType = flaw.Type,
                            FlawValue = flaw.FlawValue,
                            BlockId = blockPos,
                            GlobalPos = globalPoint,
                            SamplePos = samplePoint,
                            GlobalCADPos = new PointF(flaw.GlobalCadX, flaw.GlobalCadY),
                            FlawPos = new PointF(flaw.FlawX, flaw.FlawY),
                            FlawSource = FlawSource.ServerA,
                            ObjectType = (ObjectType)flaw.BelongTo,
                            IgnoreTag = flaw.Tag,
                            IgnoredReason = flaw.IgnoreReason,
                            IsIgnored = flaw.Ignore,
                        };
                        blockResult.FlawList.Add(flawItem);
                    }

                    // Ignored flaws are counted as well, because FlawList includes them with
                    // IsIgnored set.
                    Interlocked.Add(ref _totalFlaws, blockResult.FlawList.Count);
                    Interlocked.Add(ref _suspectedFlaws, blockResult.SuspectedFlawCount);

                    // Files are written in debug mode or when the block has at least one flaw. For
                    // example, 3 flaws without debug saves files, while 0 flaws without debug
                    // saves nothing.
                    bool saveBmps = TaskInfo.Params.EnableDebug || result.FlawList.Length > 0;

                    if (saveBmps)
                    {
                        try
                        {
                            var newId = blockResult.GridData.GetNewId();
                            var sampleBytes = e.SampleJpeg;
                            if (sampleBytes != null && sampleBytes.Length > 0)
                            {
                                // The extension follows UseBic, and the bytes are the ones read
                                // from the image source.
                                var path = e.ImageServerBlock.UseBic
                                    ? Path.Combine(TaskInfo.ResultPath, newId + ".bic")
                                    : Path.Combine(TaskInfo.ResultPath, newId + ".jpg");
                                File.WriteAllBytes(path, e.SampleJpeg);
                            }

                            // A block without an image has no CAD block or masks; only what it has is saved.
                            using var cadBmp = e.CadBlockData.CadBlock?.AsBitmap();
                            if (cadBmp != null)
                            {
                                // Each bitmap is BMP-encoded straight into an LZ4-compressed file
                                // named after the grid id.
                                var path = Path.Combine(TaskInfo.ResultPath, newId + ".bmp.lz4");
                                CompressHelper.CompressToFile(path, stream =>
                                {
                                    using var adapter = cadBmp.CreateAdapter();
                                    BitmapFileEncoder.Instance.Encode(adapter, stream);
                                }, Lz4Compressor.Instance);
                            }

                            using var maskBmp = e.CadBlockData.CadMaskBlock?.AsBitmap();
                            if (maskBmp != null)
                            {
                                var path = Path.Combine(TaskInfo.ResultPath, newId + "_mask.bmp.lz4");
                                CompressHelper.CompressToFile(path, stream =>
                                {
                                    using var adapter = maskBmp.CreateAdapter();
                                    BitmapFileEncoder.Instance.Encode(adapter, stream);
                                }, Lz4Compressor.Instance);
                            }

                            using var sampleMaskBmp = e.CadBlockData.SampleMaskBlock?.AsBitmap();
                            if (sampleMaskBmp != null)
                            {
                                var path = Path.Combine(TaskInfo.ResultPath, newId + "_sample_mask.bmp.lz4");
                                CompressHelper.CompressToFile(path, stream =>
                                {
                                    using var adapter = sampleMaskBmp.CreateAdapter();
                                    BitmapFileEncoder.Instance.Encode(adapter, stream);
                                }, Lz4Compressor.Instance);
                            }

                            // The border image comes from the result's SampleGray and is saved
                            // with the _border suffix.
                            using var borderBmp = e.BlockContextResult.SampleGray?.AsBitmap();
                            {
                                if (borderBmp != null)
                                {
                                    var path = Path.Combine(TaskInfo.ResultPath, newId + "_border.bmp.lz4");
                                    CompressHelper.CompressToFile(path, stream =>
                                    {
                                        using var adapter = borderBmp.CreateAdapter();
                                        BitmapFileEncoder.Instance.Encode(adapter, stream);
                                    }, Lz4Compressor.Instance);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A result whose files could not be written still goes out, marked, so the
                            // task counts it and can finish.
                            blockResult.HasError = true;
                            blockResult.ErrorMessage = "SaveResultError->" + ex.Message;
                            _serviceContext.OutputMessage($"BlockError->{blockResult.GetNewId()} | {blockResult.ErrorMessage}");
                        }
                    }

                    // The block is counted before it enters the bag. Finishing still waits for it,
                    // because the popped count must also reach the pulled count.
                    Interlocked.Increment(ref _blocksProcessed);
                    _result.Add(blockResult);

                    // The debug zip is kept only for blocks whose inspection failed, so that
                    // failing input stays on disk.
                    string blockZip = Path.Combine(TaskInfo.ResultPath, e.ImageServerBlock.GetNewId() + ".zip");
                    if (File.Exists(blockZip) && !e.BlockContextResult.HasError)
                        File.Delete(blockZip);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so nothing is thrown back into the inspector
                // that raised the event.
                LoggerHelper.Default.Error(ex, $"BlockProcessed(object sender, BlockContext e)->{ex}");
            }
        }

        /// <summary>
        /// The token stops pullers at their next loop check and is also passed to each BlockContext
        /// and to the inspector's Add. Status becomes Cancelled unless the task is already in
        /// Error.
        /// </summary>
        public ActionResult Cancel()
        {
            _sw.Stop();
            _cts?.Cancel();
            if (InspectionTaskStatus != InspectionTaskStatus.Error)
                InspectionTaskStatus = InspectionTaskStatus.Cancelled;
            return ActionResult.OK;
        }

        /// <summary>
        /// 获取Block
        /// </summary>
        public ActionResult PopResult(out BlockResult blockResult, out bool isFinished)
        {
            // ConcurrentBag is unordered, so results come out in no fixed block order.
            isFinished = false;
            try
            {
                if (_result.TryTake(out blockResult))
                {
                    // In debug mode, every popped result waits here until Confirm is called with
                    // its id.
                    if (TaskInfo.Params.EnableDebug)
                        _resultNeedConfirm.TryAdd(blockResult.GetNewId(), blockResult);
                    Interlocked.Increment(ref _resultPopped);
                    return ActionResult.OK;
                }

                isFinished = GetIsFinished();
                // Unconfirmed results go back into the bag. For example, with 10 pulled, 10 popped
                // and 2 unconfirmed, the popped count drops to 8, the 2 results are re-added and
                // isFinished becomes false, so they are popped again.
                if (isFinished && !_resultNeedConfirm.IsEmpty)
                {
                    //重传
                    _serviceContext.OutputMessage($"分块拉取错误 | 错误分块数 {_resultNeedConfirm.Count} | 重试 {++_retryCount}", MessageLevel.Important);
                    foreach (var blockResult2 in _resultNeedConfirm.Values.ToArray())
                    {
                        Interlocked.Decrement(ref _resultPopped);
                        _result.Add(blockResult2);
                    }
                    _resultNeedConfirm.Clear();
                    isFinished = false;
                }
            }
            catch (Exception ex)
            {
                blockResult = null;
                isFinished = false;
                return new ActionResult(-1, ex.Message);
            }
            finally
            {
                // Idle is set only when the whole task has finished, not after each pop.
                if (isFinished)
                    InspectionTaskStatus = InspectionTaskStatus.Idle;
            }

            return ActionResult.OK;
        }

        private bool GetIsFinished()
        {
            // With 40 blocks pulled, this is true only once pulling has ended, 40 blocks are
            // processed and 40 results are popped.
            return _addFinished && _blocksProcessed == _blockFromImageServerCount && _resultPopped == _blockFromImageServerCount;
        }

        /// <summary>
        /// Disposes the token source without cancelling it.
        /// </summary>
        public void Dispose()
        {
            _inspector.Processed -= BlockProcessed;
            _cts?.Dispose();
        }

        /// <summary>
        /// An unknown or already-confirmed id is ignored; outside debug mode nothing is ever
        /// waiting here.
        /// </summary>
        public ActionResult Confirm(string blockId)
        {
            _resultNeedConfirm.TryRemove(blockId, out _);
            return ActionResult.OK;
        }
    }
}
