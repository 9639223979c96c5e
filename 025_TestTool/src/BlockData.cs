/*
 * Loads a zip archive holding one block's JSON dump record, several optional bitmaps and a binary
 * drill list, and exposes them as images plus pass-through properties over the live record.
 * FromFile is the only way to create an instance, because the constructor is private. FromFile
 * zeroes three parameters before construction, and the constructor takes a JSON clone of the
 * record at that point. Restore later hands the live record and that clone to JsonHelper to reset
 * edits such as BlockSkewLift changes. GetThumb crops the outbox region out of the thumbnail.
 */
using DaldeZo.Core;
using DaldeZo.Core.Inspector;
using SysaLix.Briterio.Utility;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using Utility;
using Point = System.Drawing.Point;

namespace TestTool
{
    internal sealed class BlockData : IDisposable
    {
        public Bitmap Thumbnail { get; }

        public Bitmap DIBSampleBlock { get; }

        public Bitmap SampleGray { get; }

        public Bitmap CadBlock { get; }

        public Bitmap CadMaskBlock { get; }

        /// <summary>
        /// SampleMask is the only image with a public setter, and Dispose disposes whatever it
        /// holds at that time.
        /// </summary>
        public Bitmap SampleMask { get; set; }

        public Bitmap SampleBorder { get; }

        public ParamSet ParamSet => _blockDumpData.ParamSet;
        public Rectangle FullOutbox => _blockDumpData.Outbox;

        public float OutboxAngle => _blockDumpData.OutboxAngle;

        public Rectangle SampleBlockROI => _blockDumpData.BlockGlobalRect;

        public int BlockOffsetY => _blockDumpData.BlockOffsetY;

        public string BoardId { get; }

        /// <summary>
        /// Reads and writes go straight to the live dump record, so a value set here is part of
        /// what Restore resets.
        /// </summary>
        public int BlockSkewLift
        {
            get => _blockDumpData.BlockSkewLift;
            set => _blockDumpData.BlockSkewLift = value;
        }

        public Rectangle CadOutbox { get; init; }

        public int[] DrillParam { get; set; } = Array.Empty<int>();

        public int DrillCount { get; set; } = 0;

        private readonly BlockDumpData _blockDumpData;
        /// <summary>
        /// Deep copy taken once in the constructor and never written afterwards; Restore uses it as
        /// its source.
        /// </summary>
        private readonly BlockDumpData _blockDumpDataBackup;

        private BlockData(BlockDumpData data, Bitmap thumbnail,
                          Bitmap dibSampleBlock, Bitmap sampleGray, Bitmap sampleMask,
                          Bitmap cadBlock, Bitmap cadMaskBlock, Bitmap sampleBorder)
        {
            // The clone is taken before anything else touches the record, so it matches the record
            // exactly as FromFile passes it in, with its zeroed parameters.
            _blockDumpDataBackup = JsonHelper.JsonClone(data);
            _blockDumpData = data;
            // Joins the board number, material name and side id with single spaces.
            BoardId = data.BoardNO + " " + data.MaterialFullName + " " + data.BoardSideId;
            Thumbnail = thumbnail;
            DIBSampleBlock = dibSampleBlock;
            SampleGray = sampleGray;
            CadBlock = cadBlock;
            CadMaskBlock = cadMaskBlock;
            SampleBorder = sampleBorder;
            SampleMask = sampleMask;
        }

        /// <summary>
        /// 加载事发数据
        /// </summary>
        public static SysaLix.Common.ActionResult<BlockData> FromFile(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                // The JSON entry is the only required one; without it the result carries code -1
                // and no block.
                if (!CompressHelper.ReadObjectEntry<BlockDumpData>(zip, "blockData.json", out var data))
                    return new SysaLix.Common.ActionResult<BlockData>(-1, "不包含block.json文件");

                // The return values of these image reads are not checked, so an absent image entry
                // does not stop the load.
                CompressHelper.TryReadEntry(zip, "dibSampleBlock.bmp", stream => (Bitmap)Image.FromStream(stream), out var dibSampleBlock);
                CompressHelper.TryReadEntry(zip, "sampleGray.bmp", stream => (Bitmap)Image.FromStream(stream), out var sampleGray);
                CompressHelper.TryReadEntry(zip, "cadBlock.bmp", stream => (Bitmap)Image.FromStream(stream), out var cadBlock);
                CompressHelper.TryReadEntry(zip, "cadMaskBlock.bmp", stream => (Bitmap)Image.FromStream(stream), out var cadMaskBlock);
                CompressHelper.TryReadEntry(zip, "sampleBorder.bmp", stream => (Bitmap)Image.FromStream(stream), out var sampleBorder);
                CompressHelper.TryReadEntry(zip, "thumbnail.jpg", stream => (Bitmap)Image.FromStream(stream), out var thumbnail);
                CompressHelper.TryReadEntry(zip, "sampleMaskBlock.bmp", stream => (Bitmap)Image.FromStream(stream), out var sampleMaskBlock);
                var drillCount = 0;
                // drillCount is assigned only through the lambda's out parameter, so it stays 0 if
                // the lambda never runs; a null drillParam becomes an empty array below.
                CompressHelper.TryReadEntry(zip, "DrillList.bin", (stream, length) => DrillDataTool.LoadParamArray(stream, length, out drillCount), out var drillParam);
                // These three parameters are zeroed before the constructor clones the record, so
                // Restore keeps them at zero.
                data.ParamSet.PreCheckParams.CutCADConcaveCornerSize = 0;
                data.ParamSet.PreCheckParams.CutCADConvexCornerSize = 0;
                data.ParamSet.EtchFactor = 0;

                return new SysaLix.Common.ActionResult<BlockData>(new BlockData(data, thumbnail, dibSampleBlock, sampleGray, sampleMaskBlock, cadBlock, cadMaskBlock, sampleBorder)
                {
                    DrillParam = drillParam ?? Array.Empty<int>(),
                    DrillCount = drillCount,
                    CadOutbox = Rectangle.Empty,
                });
            }
        }


        public IBitmapData GetThumb()
        {
            using (var sampleBlockAdapter = BitmapHelper.CreateAdapter(Thumbnail))
            {
                // Rectangle is a struct, so scaling this copy leaves the stored outbox unchanged.
                // Each field is divided by 10 with integer truncation, so X=1234 and Width=5678
                // become 123 and 567.
                var fullOutbox = FullOutbox;
                fullOutbox.X /= 10;
                fullOutbox.Y /= 10;
                fullOutbox.Width /= 10;
                fullOutbox.Height /= 10;
                float angle = OutboxAngle;
                // The crop is centred on the scaled box centre and rotated by OutboxAngle. For
                // example, Left=123 and Right=690 give a centre X of (123+690)/2 = 406.
                var thumb = Tools.getSubDIB(sampleBlockAdapter, new Point((fullOutbox.Left + fullOutbox.Right) / 2, (fullOutbox.Top + fullOutbox.Bottom) / 2), fullOutbox.Size, angle);
                return thumb;
            }
        }


        public void Dispose()
        {
            DIBSampleBlock?.Dispose();
            SampleGray?.Dispose();
            CadBlock?.Dispose();
            CadMaskBlock?.Dispose();
            SampleBorder?.Dispose();
            SampleMask?.Dispose();
        }

        /// <summary>
        /// 重置到初始状态
        /// </summary>
        public void Restore()
        {
            // Reset the live record from the backup taken at construction.
            JsonHelper.JsonPopulateObjectFrom(_blockDumpData, _blockDumpDataBackup);
        }
    }
}
