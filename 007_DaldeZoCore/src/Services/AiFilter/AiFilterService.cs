/*
 * Decides whether a detected flaw may be ignored by classifying an image patch around it. DoWork
 * validates the configured model path, loads a YoloScorer, publishes it under _lockObj, reports
 * Working and sets IsReady, then blocks until cancellation; after that it clears readiness and the
 * scorer, and disposes the scorer. CanIgnore answers true only when the filter is enabled and
 * ready and the top class scores at least TestScore, giving that class label as the reason; any
 * exception yields false. Predict calls run under the same lock, so at most one runs at a time.
 */
using DaldeZo.Common.Dto;
using DaldeZo.Core.Score;
using DaldeZo.Core.Score.Models;
using SysaLix.Common;
using SysaLix.Imaging.OpenCvSharp;
using SysaLix.Service;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using static SysaLix.Imaging.RectExt;
using static SysaLix.Imaging.SubBitmapDataExt;

namespace DaldeZo.Core.Services.AiFilter
{
    /// <summary>
    /// Defaults: 64-pixel sample patches and a 0.5 score threshold.
    /// </summary>
    public class AiFilterConfig : ConfigDataBase
    {
        public bool Enabled { get; set; }
        public string ModelFilePath { get; set; }
        public int SampleImageSize { get; set; } = 64;
        public float TestScore { get; set; } = 0.5f;
    }

    [ServiceProvider("AI假点过滤")]
    [ProviderVersion("1.0.0.0")]
    class AiFilterProvider : ServiceProvider
    {
        /// <summary>
        /// Builds one service instance for each container item.
        /// </summary>
        public override IActionResult<IServiceComponent> CreateInstance(
            ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(
                new AiFilterService(containerItem));
    }

    sealed class AiFilterService :
        ServiceComponentBase,
        IConfigurable,
        IFlawFilter
    {
        /// <summary>
        /// Guards swapping _scorer and serialises Predict calls.
        /// </summary>
        private readonly object _lockObj = new object();
        private ServiceContext _context;
        private YoloScorer<YoloMYHoleModel> _scorer;

        public ContainerItem ContainerItem { get; }

        public AiFilterConfig Config { get; } = new AiFilterConfig();

        public AiFilterService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            // Needs no other roles and offers only IFlawFilter.
            DependencyInterface = new RoleDependent[0];
            RoleInterfaces = new[]
            {
                typeof(IFlawFilter)
            };
        }

        /// <summary>
        /// Codes: -1 when no path is set, -2 when the file is missing, -3 when loading or waiting
        /// throws.
        /// </summary>
        public override IActionResult DoWork(
            ServiceContext context,
            CancellationToken cancellationToken)
        {
            _context = context;
            if (string.IsNullOrWhiteSpace(Config.ModelFilePath))
            {
                _context.OutputMessage("未配置模型文件", MessageLevel.Fatal);
                return new ActionResult(-1, "未配置模型文件");
            }
            if (!File.Exists(Config.ModelFilePath))
            {
                _context.OutputMessage(
                    $"配置文件不存在[{Config.ModelFilePath}]",
                    MessageLevel.Fatal);
                return new ActionResult(-2, "未配置模型文件");
            }
            try
            {
                // The using ties the scorer's lifetime to this blocking call; it is disposed when
                // DoWork returns.
                using (var scorer = new YoloScorer<YoloMYHoleModel>(
                    Config.ModelFilePath))
                {
                    lock (_lockObj)
                    {
                        _scorer = scorer;
                    }
                    context.ReportStatus(ServiceState.Working);
                    IsReady = true;
                    // Blocks the calling thread until cancellation is requested.
                    cancellationToken.WaitHandle.WaitOne();
                    // Cleared before the scorer is removed, so new CanIgnore calls return false
                    // first.
                    IsReady = false;
                    lock (_lockObj)
                    {
                        _scorer = null;
                    }
                    return ActionResult.OK;
                }
            }
            catch (Exception ex)
            {
                _context.OutputMessage("AIFilter服务启动失败", MessageLevel.Fatal);
                return new ActionResult(-3, ex);
            }
        }

        /// <summary>
        /// Returns this instance whatever interface type is asked for.
        /// </summary>
        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData() => ActionResult.OK;

        public bool Enabled { get => Config.Enabled; }
        public int SampleImageSize { get => Config.SampleImageSize; }

        /// <summary>
        /// The window is centred on SamplePos and clipped to the block image, then resized to the
        /// model input. With size 64 and SamplePos (100, 20), the window is (68, -12, 64, 64);
        /// against an image starting at (0, 0) this clips to (68, 0, 64, 52). Tag is always null.
        /// </summary>
        public bool CanIgnore(FlawItem flawItem, SysaLix.Imaging.IBitmapData blockImage,
            out string tag, out string reason)
        {
            reason = null;
            tag = null;
            try
            {
                if (!Config.Enabled || !IsReady) return false;
                int sampleImageSize = Config.SampleImageSize;
                var window = new SysaLix.Imaging.Rect(
                            (int)(flawItem.SamplePos.X - sampleImageSize / 2f),
                            (int)(flawItem.SamplePos.Y - sampleImageSize / 2f),
                            sampleImageSize,
                            sampleImageSize);
                var validWindow = window.Intersect(blockImage.GetRect());
                using (var clampedFlawRegion = blockImage.CreateSubRef(validWindow))
                using (var resizeSubImage = clampedFlawRegion.CvResize(
                _scorer.ImageWidth,
                _scorer.ImageHeight))
                {
                    lock (_lockObj)
                    {
                        var prediction = _scorer.Predict(resizeSubImage);
                        if (prediction.Score >= Config.TestScore)
                        {
                            reason = prediction.Label;
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The patch is centred with integer division and is neither clipped nor resized here.
        /// Predict accepts it only when its size and channels match the model; otherwise the
        /// ArgumentException is caught and false is returned.
        /// </summary>
        public bool CanIgnore(SysaLix.Imaging.IBitmapData bitmapData,
            Point flawPos, out string tag, out string reason)
        {
            reason = null;
            tag = null;
            try
            {
                if (!Config.Enabled || !IsReady) return false;
                var clampFlawRegionRect = new SysaLix.Imaging.Rect(
                    flawPos.X - SampleImageSize / 2,
                    flawPos.Y - SampleImageSize / 2,
                    SampleImageSize,
                    SampleImageSize);
                using (var clampedFlawRegion = bitmapData.CreateSubRef(clampFlawRegionRect))
                {
                    lock (_lockObj)
                    {
                        var prediction = _scorer.Predict(clampedFlawRegion);
                        if (prediction.Score >= Config.TestScore)
                        {
                            reason = prediction.Label;
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Set only by DoWork: true while a scorer is loaded and the service waits for
        /// cancellation.
        /// </summary>
        public bool IsReady { get; private set; }
    }
}
