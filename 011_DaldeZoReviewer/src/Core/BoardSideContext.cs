/*
 * Manages one board side's review data on disk. It reads JSON files from a folder named by Id
 * under the data folder, lays saved review results over the inspection flaws, and indexes the
 * blocks. It also serves thumbnail, block and CAD block images, caching one decoded image per
 * block, and writes results back to ReviewerData.json. BoardSideViewModel sets the order of calls:
 * Init loads the data and pages the flaws, ConfirmCurrentPage fills unset results, and Stage or
 * Commit saves. Commit also hands the context to a VRS output. Images handed out are copies, and
 * cached originals are released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using DaldeZo.Common.Dto;
using DaldeZo.Core;
using DaldeZo.Core.Dto;
using DaldeZo.Reviewer.Services;

using SysaLix.Briterio;
using SysaLix.Briterio.Extensions.Lz4Compressor;
using SysaLix.Briterio.IO.Compression;
using SysaLix.Briterio.Utility;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;

namespace DaldeZo.Reviewer.Core;

/// <summary>
/// 面数据上下文
/// </summary>
internal sealed class BoardSideContext : IDisposable
{
    /// <summary>
    /// 面数据来自的所在目录
    /// </summary>
    private readonly string _dataFolder;
    /// <summary>
    /// 板面侧别
    /// </summary>
    public BoardSide BoardSide { get; }

    /// <summary>
    /// 检测数据
    /// </summary>
    private readonly InspectionData _data = new();
    /// <summary>
    /// 检测参数详情
    /// </summary>
    private readonly DetectionData _detectionData = new();

    /// <summary>
    /// VRS结果上传状态
    /// </summary>
    public VrsExportStatus VrsStatus
    {
        // Reads and writes go straight to BoardSideItem, so changes made by LoadData show up in
        // the caller's item as well.
        get => BoardSideItem.VrsStatus;
        set => BoardSideItem.VrsStatus = value;
    }

    /// <summary>
    /// 最终不良数量
    /// </summary>
    public int FinalFlaws
    {
        // This passes straight through to BoardSideItem like VrsStatus; SaveData recomputes it
        // from NG results before writing.
        get => BoardSideItem.FinalFlaws;
        set => BoardSideItem.FinalFlaws = value;
    }

    /// <summary>
    /// 不良基本信息列表
    /// </summary>
    public FlawItemContext[]? Flaws { get; private set; }

    /// <summary>
    /// 检测参数详情
    /// </summary>
    public DetectionData DetectionData => _detectionData;

    /// <summary>
    /// Id
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// 批次/工单号
    /// </summary>
    public string LotNumber { get; }

    /// <summary>
    /// 序号
    /// </summary>
    public int SequenceNO { get; }

    /// <summary>
    /// 全部分块图像暂存
    /// </summary>
    private readonly Dictionary<string, IBitmapData> _blockImages = [];
    /// <summary>
    /// 全部分块CAD图像暂存
    /// </summary>
    private readonly Dictionary<string, IBitmapData> _blockCadImages = [];

    /// <summary>
    /// 切分后的分块数据
    /// </summary>
    private readonly Dictionary<string, GridData2> _blocks = [];

    /// <summary>
    /// 切分后的分块数据
    /// </summary>
    public IReadOnlyDictionary<string, GridData2> Blocks => _blocks;

    /// <summary>
    /// 原始数据
    /// </summary>
    public BoardSideItem BoardSideItem { get; }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="boardSideItem"></param>
    /// <param name="dataFolder"></param>
    public BoardSideContext(BoardSideItem boardSideItem, string dataFolder)
    {
        // Identity fields are copied once here, so later changes to the item's Id, side, lot or
        // sequence do not reach this context, unlike VrsStatus and FinalFlaws.
        _dataFolder = dataFolder;
        BoardSideItem = boardSideItem;
        Id = BoardSideItem.Id;
        BoardSide = boardSideItem.BoardSide;
        LotNumber = boardSideItem.LotNumber;
        SequenceNO = boardSideItem.SequenceNO;
    }

    /// <summary>
    /// 装入数据
    /// </summary>
    public void LoadData()
    {
        // With no Id there is no folder to read, so flaws, blocks and details all keep their
        // previous content.
        if (string.IsNullOrEmpty(Id))
            return;
        // Clearing first lets LoadData run again without Add failing on keys left from an earlier
        // load.
        _blocks.Clear();

        var dataPath = Path.Combine(_dataFolder, Id);
        ReviewerData? reviewerData = null;
        // ReviewerData.json is read before inspection.json so its saved per-flaw results are at
        // hand when the flaw list is built.
        if (new FileInfo(Path.Combine(dataPath, "ReviewerData.json")) is { Exists: true } rFi)
        {
            reviewerData = new();
            JsonHelper.FromJsonFile(rFi.FullName, reviewerData);
            VrsStatus = reviewerData.Status;
            FinalFlaws = reviewerData.FinalFlaws;
        }
        if (new FileInfo(Path.Combine(dataPath, "inspection.json")) is { Exists: true } fi)
        {
            JsonHelper.FromJsonFile(fi.FullName, _data);

            // Saved results are matched to inspection flaws by FlawItem.Index, not by position.
            // With saved entries {3: NG} over flaws with Index 1 and 3, flaw 3 gets NG and flaw 1
            // keeps ResultType's default value.
            if (reviewerData?.Flaws is { Length: > 0 } reviewerDataFlaws)
            {
                // ToDictionary throws if two saved entries share an Index.
                Dictionary<int, FinalFlawItem> dics = reviewerDataFlaws.ToDictionary(d => d.Index, d => d);
                Flaws = new FlawItemContext[_data.Flaws.Count];
                for (int i = 0; i < _data.Flaws.Count; i++)
                {
                    var flawItem = _data.Flaws[i];
                    Flaws[i] = new FlawItemContext(flawItem);
                    if (dics.TryGetValue(flawItem.Index, out var outResultType))
                    {
                        Flaws[i].ResultType = outResultType.ResultType;
                    }
                }
            }
            else
            {
                // Without saved results every flaw starts with ResultType's default value.
                Flaws = _data.Flaws.Select(d => new FlawItemContext(d)).ToArray();
            }

            // Each block is indexed twice, by GetNewId() and by its global top-left corner, so a
            // block at (120, 40) is also found as "120_40". Dictionary.Add throws if any key
            // repeats.
            foreach (var block in _data.GridDataList)
            {
                _blocks.Add(block.GetNewId(), block);
                var pt = block.GlobalRect.Location;
                _blocks.Add($"{pt.X}_{pt.Y}", block);
            }
        }

        // detection.json fills DetectionData, whose material and layer names LoadCadThumbnail
        // relies on.
        if (new FileInfo(Path.Combine(dataPath, "detection.json")) is { Exists: true } detectionFi)
        {
            JsonHelper.FromJsonFile(detectionFi.FullName, _detectionData);
        }
    }

    /// <summary>
    /// 写入数据
    /// </summary>
    /// <returns></returns>
    public ActionResultValue SaveData()
    {
        try
        {
            if (string.IsNullOrEmpty(Id))
            {
                return ActionResultValue.CreateFault(-1, "No Id");
            }

            // Only NG results are counted, so flaws [NG, OK, NG] give 2, and a missing flaw list
            // gives 0.
            FinalFlaws = Flaws?.Count(d => d.ResultType == ResultType.NG) ?? 0;

            var dataPath = Path.Combine(_dataFolder, Id);
            // Only the base data folder is checked here; the Id subfolder is used as it is.
            if (!Directory.Exists(_dataFolder))
            {
                return ActionResultValue.CreateFault(-1, "DataFolder Not Exist");
            }

            var filepath = Path.Combine(dataPath, "ReviewerData.json");
            // Results are stored as Index/ResultType pairs, the form LoadData matches back onto
            // the inspection flaws.
            var reviewerData = new ReviewerData
            {
                Status = VrsStatus,
                BoardSideId = Id,
                Flaws = Flaws?.Select(d => new FinalFlawItem(d)).ToArray(),
                FinalFlaws = FinalFlaws
            };
            return JsonHelper.SerializeToFile(reviewerData, filepath);
        }
        catch (Exception ex)
        {
            // Any exception is turned into a fault with code -99 instead of being thrown.
            var err = ActionResultValue.CreateFault(-99, $"写入数据失败:{ex.Message}", ex);
            return err;
        }
    }

    /// <summary>
    /// 获取缩略图
    /// </summary>
    /// <param name="image"></param>
    /// <returns></returns>
    public ActionResultValue GetThumbnail(out IBitmapData? image)
    {
        image = null;
        var dataPath = Path.Combine(_dataFolder, Id);
        // The .bic name is tried before .jpg, and the loop stops at the first file that exists.
        string[] files = ["thumbnail.bic", "thumbnail.jpg"];
        FileInfo? thumbnailInfo = null;
        foreach (var file in files)
        {
            thumbnailInfo = new FileInfo(Path.Combine(dataPath, file));
            if (thumbnailInfo.Exists)
                break;
        }
        // When neither file exists, thumbnailInfo holds the last missing candidate, so this one
        // check covers both.
        if (thumbnailInfo is not { Exists: true })
            return ActionResultValue.CreateFault(-1, "NotFound");
        // .bic files are read through CryptoStreamHelper with CryptoTransform.Instance; other
        // files are opened as plain streams.
        using var fs = thumbnailInfo.Extension.Equals(".bic", StringComparison.OrdinalIgnoreCase)
            ? CryptoStreamHelper.OpenFile(thumbnailInfo.FullName, CryptoTransform.Instance)
            : new FileStream(thumbnailInfo.FullName, FileMode.Open, FileAccess.Read);
        // The bitmap is copied with CloneData(true) so the returned image stays usable after the
        // stream and bitmap are disposed.
        using var bitmap = (Bitmap)Bitmap.FromStream(fs);
        image = bitmap.CloneData(true);
        return ActionResultValue.OK;
    }

    /// <summary>
    /// 获取分块图像
    /// </summary>
    /// <param name="blockId"></param>
    /// <param name="image"></param>
    /// <returns></returns>
    public ActionResultValue GetBlockImage(string blockId, out IBitmapData? image)
    {
        image = null;
        // blockId may be either of the two key forms stored by LoadData.
        if (!_blocks.TryGetValue(blockId, out var block))
        {
            image = null;
            return ActionResultValue.CreateFault(-1, "未找到分块");
        }

        // The cache key is always GetNewId(), so both key forms share one cached image.
        if (!_blockImages.TryGetValue(block.GetNewId(), out var blockImage))
        {
            var dataPath = Path.Combine(_dataFolder, Id);
            // Files named by the given key are tried before files named by GetNewId(), with .bic
            // before .jpg in each pair.
            var imageFi = Array.Find(new[]
                {
                    new FileInfo(Path.Combine(dataPath, blockId + ".bic")),
                    new FileInfo(Path.Combine(dataPath, blockId + ".jpg")),
                    new FileInfo(Path.Combine(dataPath, block.GetNewId() + ".bic")),
                    new FileInfo(Path.Combine(dataPath, block.GetNewId() + ".jpg")),
                }, d => d.Exists);
            if (imageFi is not { Exists: true })
                return ActionResultValue.CreateFault(-1, "NotFound");
            using var fs = imageFi.Extension.Equals(".bic", StringComparison.OrdinalIgnoreCase)
                ? CryptoStreamHelper.OpenFile(imageFi.FullName, CryptoTransform.Instance)
                : new FileStream(imageFi.FullName, FileMode.Open, FileAccess.Read);
            using (var bitmap = (Bitmap)Bitmap.FromStream(fs))
            {
                blockImage = bitmap.CloneData(true);
                _blockImages.Add(block.GetNewId(), blockImage);
            }
        }

        // The caller gets its own copy to dispose; the cached original stays owned by this context
        // until Dispose.
        image = blockImage?.CloneData();
        return ActionResultValue.OK;
    }

    /// <summary>
    /// 获取分块CAD图像
    /// </summary>
    /// <param name="blockId"></param>
    /// <param name="image"></param>
    /// <returns></returns>
    public ActionResultValue GetCadBlockImage(string blockId, out IBitmapData? image)
    {
        image = null;
        if (!_blocks.TryGetValue(blockId, out var block))
        {
            image = null;
            return ActionResultValue.CreateFault(-1, "未找到分块");
        }

        // CAD images are cached apart from camera images, under the same GetNewId() key.
        if (!_blockCadImages.TryGetValue(block.GetNewId(), out var blockImage))
        {
            var dataPath = Path.Combine(_dataFolder, Id);
            var testFs = new string[]
            {
                Path.Combine(dataPath, blockId + ".bmp.gz"),
                Path.Combine(dataPath, blockId + ".bmp.lz4"),
                Path.Combine(dataPath, block.GetNewId() + ".bmp.gz"),
                Path.Combine(dataPath, block.GetNewId() + ".bmp.lz4"),
            };
            foreach (var testFile in testFs)
            {
                var info = new FileInfo(testFile);
                // Missing or empty files are skipped so the next candidate is tried.
                if (info is not { Exists: true, Length: > 0 })
                {
                    continue;
                }
                IDataCompressor compressor;
                // The compressor is chosen from the last extension only, .gz or .lz4.
                switch (Path.GetExtension(testFile).ToLower())
                {
                    case ".gz":
                        compressor = GZipCompressor.Instance;
                        break;
                    case ".lz4":
                        compressor = Lz4Compressor.Instance;
                        break;
                    default:
                        return ActionResultValue.CreateFault(-2, "不正确的扩展名");
                }
                // The decompressed stream holds the .bmp data, which is decoded and copied before
                // both are disposed.
                using var ms = CompressHelper.Decompress(testFile, compressor);
                using var bitmap = (Bitmap)Bitmap.FromStream(ms);
                blockImage = bitmap.CloneData(true);
                _blockCadImages.Add(block.GetNewId(), blockImage);
                // The first usable file ends the search.
                break;
            }
        }
        // blockImage is still null here when no candidate file exists or has data.
        if (blockImage is null)
            return ActionResultValue.CreateFault(-2, "文件不存在");
        image = blockImage.CloneData();
        return ActionResultValue.OK;
    }

    /// <summary>
    /// 释放内存
    /// </summary>
    public void Dispose()
    {
        // ToArray takes a snapshot before the maps are cleared. Afterwards the block index is
        // empty, so image lookups fail until LoadData runs again.
        foreach (var image in _blockImages.Values.ToArray())
        {
            if (image is null)
                continue;
            image.Dispose();
        }
        _blockImages.Clear();
        foreach (var image in _blockCadImages.Values.ToArray())
        {
            if (image is null)
                continue;
            image.Dispose();
        }
        _blockCadImages.Clear();
        _blocks.Clear();
    }

    /// <summary>
    /// 获取整版CAD图像缩略图
    /// </summary>
    /// <param name="materialLib4"></param>
    /// <param name="image"></param>
    /// <returns></returns>
    internal ActionResultValue LoadCadThumbnail(IMaterialLib4? materialLib4, out IBitmapData? image)
    {
        image = null;
        if (materialLib4 is null)
            return ActionResultValue.CreateFault(-1, "NoMaterialLib");
        // The names come from DetectionData and are only filled once LoadData has read
        // detection.json.
        var actionRet = materialLib4.LoadCadThumbnail(DetectionData.MaterialName, DetectionData.LayerName);
        // A failed library result is wrapped and returned, leaving image null.
        if (!actionRet.Success)
            return new ActionResultValue(actionRet);
        image = actionRet.Data;
        return ActionResultValue.OK;
    }
}

/// <summary>
/// Per-flaw record written to ReviewerData.json, holding the flaw's Index and its review result.
/// </summary>
internal struct FinalFlawItem
{
    public int Index { get; set; }
    public ResultType ResultType { get; set; }
    public FinalFlawItem() { }
    public FinalFlawItem(FlawItemContext flawItemContext)
    {
        Index = flawItemContext.FlawItem.Index;
        ResultType = flawItemContext.ResultType;
    }
}

/// <summary>
/// Drives review of one board side: pages the flaws, fills default results, saves, and queues the
/// VRS export.
/// </summary>
internal class BoardSideViewModel(BoardSideContext boardSideContext, IMaterialLib4? materialLib, IVrsOutput? vrs) : IDisposable
{
    private readonly IMaterialLib4? _materialLib = materialLib;
    private readonly IVrsOutput? _vrs = vrs;

    public BoardSideContext BoardSideContext { get; } = boardSideContext;

    /// <summary>
    /// ReviewerSetting.OperationModel
    /// </summary>
    public OperationMode OperationMode { get; set; }
    /// <summary>
    /// OperationMode == Confirm ? OK : NG
    /// </summary>
    public ResultType DefaultResult => OperationMode == OperationMode.Inspection ? ResultType.NG : ResultType.OK;

    /// <summary>
    /// 当前页要检查的不良项
    /// </summary>
    public FlawPageList<FlawViewItem> PageList { get; } = new();

    /// <summary>
    /// 抑制dispose
    /// </summary>
    bool _suppressDispose = false;

    /// <summary>
    /// 初始化界面
    /// </summary>
    public ActionResultValue Init()
    {
        // Each call reloads from disk and builds fresh flaw objects when inspection.json exists,
        // so results not yet saved are replaced.
        BoardSideContext.LoadData();
        // Flaws stays null when inspection.json was never found; PageList then stays uninitialized
        // and OK is still returned.
        if (BoardSideContext.Flaws is null)
            return ActionResultValue.OK;
        var items = BoardSideContext.Flaws.Select(d => new FlawViewItem(BoardSideContext, d))
            .ToArray();
        // Flaws are shown ten per page from page 0, so 23 flaws give 3 pages.
        return PageList.Init(items, 10);
    }

    public ActionResultValue GetCadThumbnail(out IBitmapData? image)
    => BoardSideContext.LoadCadThumbnail(_materialLib, out image);
    /// <summary>
    /// Only flaws still at ResultType.None get a value: OK in Confirm mode, NG in any other mode.
    /// The page then advances, and on the last page it stays put with isLastPage true.
    /// </summary>
    public ActionResultValue ConfirmCurrentPage(out bool isLastPage)
    {
        isLastPage = false;
        foreach (var item in PageList.PageItems)
        {
            if (item.ResultType == ResultType.None)
                item.ResultType = OperationMode == OperationMode.Confirm ? ResultType.OK : ResultType.NG;
        }
        if (!PageList.NextPage())
        {
            isLastPage = true;
        }
        return ActionResultValue.OK;
    }

    public ActionResultValue Commit()
    {
        if (IsDisposed)
            throw new ObjectDisposedException(nameof(BoardSideContext));
        // Results are written before queuing, so the VRS task starts from the saved file.
        var ret = BoardSideContext.SaveData();
        if (!ret.Success)
            return ret;
        // The callback writes ReviewerData.json again when the task reports back, saving whatever
        // VrsStatus and results hold at that moment.
        ret = _vrs!.AddTask(BoardSideContext, (ActionResultValue ret) =>
        {
            BoardSideContext.SaveData();
        });
        // Once the task is queued, Dispose leaves the context and its cached images alone, since
        // the task still holds that context.
        if (ret.Success)
            _suppressDispose = true;
        return ret;
    }

    public bool IsDisposed { get; private set; }
    public void Dispose()
    {
        // Repeat calls, and calls after a successful Commit, do nothing.
        if (IsDisposed || _suppressDispose) return;
        BoardSideContext?.Dispose();
        IsDisposed = true;
    }

    /// <summary>
    /// Saves without queuing a VRS task, so the view model can still be disposed normally.
    /// </summary>
    public ActionResultValue Stage()
    {
        return BoardSideContext.SaveData();
    }
}
