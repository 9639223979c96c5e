/*
 * Holds the per-block state of one inspection task: the block's global rectangle, its sample
 * image, CAD block data, drill parameters and a result object that is flagged canceled when the
 * task's token fires. LoadFromFile rebuilds a context from a zip holding a JSON description and
 * BMP images. SaveToFile writes a zip with a JSON dump plus whichever images are still alive. Both
 * catch every exception and return a fault with code -1 instead of throwing, and Dispose releases
 * the images and result the context holds.
 */
using System;
using System.Drawing;
using System.IO.Compression;
using System.Threading;
using DaldeZo.Common.Dto;
using DaldeZo.Core;
using DaldeZo.Core.Inspector;
using SysaLix.Briterio;
using SysaLix.Briterio.SDK;
using SysaLix.Briterio.Utility;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using Newtonsoft.Json;

namespace DaldeZo.InspectorServer.Services.InspectorServer
{
    internal sealed class BlockContext : IDisposable
    {
        public BlockContext(Guid taskId, ImageServerBlock block, ParamSet paramSet, Utility.OutBox sampleOutbox, CancellationToken cancellationToken)
        {
            this.TaskId = taskId;
            this.ImageServerBlock = block;
            // Global coordinates: a block at GlobalX 100, GlobalY 200 with size 512×512 gives a
            // rectangle whose Right is 612 and Bottom is 712.
            this.BlockRoi = new Rectangle(block.GlobalX, block.GlobalY, block.Width, block.Height);
            this.CancellationToken = cancellationToken;
            // The result must exist before the callback is registered, because Register runs
            // OnCancel at once on the calling thread if the token is already canceled.
            this.BlockContextResult = new BlockContextResult(this);
            cancellationToken.Register(this.OnCancel);
            this.ParamSet = paramSet;
            this.SampleOutbox = sampleOutbox;
        }

        public Guid TaskId { get; }

        public CancellationToken CancellationToken { get; }

        public BlockContextResult BlockContextResult { get; }

        public byte[] SampleJpeg { get; set; }

        public int[] DrillParams { get; set; }

        public int DrillCount { get; set; }

        public Rectangle BlockRoi { get; }

        public ImageServerBlock ImageServerBlock { get; }

        public IBitmapData SampleDib { get; internal set; }

        public CadBlockData CadBlockData { get; internal set; }


        public ParamSet ParamSet { get; }

        public Utility.OutBox SampleOutbox { get; }

        /// <summary>
        /// Invoked through the registration made in the constructor, on whichever thread cancels
        /// the token.
        /// </summary>
        private void OnCancel()
        {
            this.BlockContextResult.SetCanceled();
        }
        /// <summary>
        /// Shape of the JSON entry read by LoadFromFile. BlockRoi is not read back, since the
        /// constructor recomputes it from ImageServerBlock. The CAD center and angle are passed on
        /// into CadBlockData.
        /// </summary>
        private class Dto
        {
            public Guid TaskId { get; set; }
            public Rectangle BlockRoi { get; set; }
            public ImageServerBlock ImageServerBlock { get; set; }
            public Size CadBlockSize { get; set; }
            public PointF CadBlockCenter { get; set; }
            public float CadBlockAngle { get; set; }

            public ParamSet ParamSet { get; set; }
            public Utility.OutBox SampleOutbox { get; set; }
        }

        /// <summary>
        /// CadBlockData is dereferenced without a null check, so it must have been assigned before
        /// disposal; SampleDib may be absent.
        /// </summary>
        public void Dispose()
        {
            SampleJpeg = null;
            SampleDib?.Dispose();
            this.CadBlockData.Dispose();
            this.BlockContextResult.Dispose();
        }


        public static ActionResultValue<BlockContext> LoadFromFile(string fileName)
        {
            try
            {

                BlockContext blockContext = null;
                // All loading happens inside the zip callback, so blockContext is only assigned if
                // the JSON entry is found; otherwise null is what gets wrapped in the returned
                // result, and no images are read.
                CompressHelper.OpenZipReader(fileName, zip =>
                {
                    Dto dResult = null;
                    if (CompressHelper.ReadTextEntry(zip, "blockContext.json", out var s))
                    {
                        dResult = JsonConvert.DeserializeObject<Dto>(s);
                        // A loaded context is never canceled, since CancellationToken.None is
                        // passed.
                        blockContext = new BlockContext(dResult.TaskId, dResult.ImageServerBlock, dResult.ParamSet, dResult.SampleOutbox, CancellationToken.None);
                    }
                    if (blockContext == null || dResult == null) return;
                    // Each image entry is decoded with Image.FromStream and turned into bitmap
                    // data through UseOnce and CloneData(true); any of the three CAD-related
                    // images may be missing, leaving null in CadBlockData.
                    CompressHelper.TryReadEntry(zip, @"SampleDib.bmp", stream => (Bitmap)Image.FromStream(stream), out var dibMap);
                    blockContext.SampleDib = dibMap.UseOnce(d => d.CloneData(true));
                    CompressHelper.TryReadEntry(zip, @"CadBlock.bmp", stream => (Bitmap)Image.FromStream(stream), out var cadBlock);
                    var cadBlockData = cadBlock?.UseOnce(d => d.CloneData(true));
                    CompressHelper.TryReadEntry(zip, @"CadMaskBlock.bmp", stream => (Bitmap)Image.FromStream(stream), out var cadMaskBlock);
                    var cadMaskBlockData = cadMaskBlock?.UseOnce(d => d.CloneData(true));
                    CompressHelper.TryReadEntry(zip, @"SampleMaskBlock.bmp", stream => (Bitmap)Image.FromStream(stream), out var sampleMaskBlock);
                    var sampleMaskBlockData = sampleMaskBlock?.UseOnce(d => d.CloneData(true));
                    blockContext.CadBlockData = new CadBlockData(cadBlockData, cadMaskBlockData, sampleMaskBlockData, dResult.CadBlockCenter, dResult.CadBlockAngle);
                });
                return new ActionResultValue<BlockContext>(blockContext);
            }
            catch (Exception xe)
            {

                // Any exception from opening, parsing or decoding becomes a fault with code -1
                // carrying the message and the exception.
                return ActionResultValue<BlockContext>.CreateFault(-1, xe.Message, xe);
            }
        }

        /// <summary>
        /// Board side, board number and material name are not held by the context and go only into
        /// the JSON dump, next to the outbox, block position, camera, row and column indices and
        /// the parameter set.
        /// </summary>
        public ActionResultValue SaveToFile(string fileName,
                                            string boardSideId,
                                            string boardNO,
                                            string materialFullName)
        {
            try
            {
                CompressHelper.CreateZipFile(fileName,
                    zip =>
                    {
                        CompressHelper.AddTextEntry(zip, "blockData.json", JsonConvert.SerializeObject(new BlockDumpData
                        {
                            BoardSideId = boardSideId,
                            BoardNO = boardNO,
                            MaterialFullName = materialFullName,

                            Outbox = this.SampleOutbox.ROI,
                            OutboxAngle = this.SampleOutbox.Angle,
                            BlockGlobalRect = this.BlockRoi,
                            CamIndex = this.ImageServerBlock.Camera,
                            RowIndex = this.ImageServerBlock.Row,
                            ColIndex = this.ImageServerBlock.Col,
                            BlockOffsetY = this.ImageServerBlock.BlockOffsetY,
                            BlockSkewLift = this.ImageServerBlock.SkewLift,
                            ParamSet = this.ParamSet
                        }));
                        // Images that are null or already disposed are left out of the zip rather
                        // than failing the save; CadBlockData itself must be non-null.
                        if (this.SampleDib != null && !this.SampleDib.IsDisposed)
                            CompressHelper.AddEntry(zip, "dibSampleBlock.bmp", fs => BitmapFileEncoder.Instance.Encode(this.SampleDib, fs));
                        if (this.CadBlockData.CadBlock != null && !this.CadBlockData.CadBlock.IsDisposed)
                            CompressHelper.AddEntry(zip, "cadBlock.bmp", fs => BitmapFileEncoder.Instance.Encode(this.CadBlockData.CadBlock, fs));
                        if (this.CadBlockData.CadMaskBlock != null && !this.CadBlockData.CadMaskBlock.IsDisposed)
                            CompressHelper.AddEntry(zip, "cadMaskBlock.bmp", fs => BitmapFileEncoder.Instance.Encode(this.CadBlockData.CadMaskBlock, fs));
                        if (this.CadBlockData.SampleMaskBlock != null && !this.CadBlockData.SampleMaskBlock.IsDisposed)
                            CompressHelper.AddEntry(zip, "sampleMaskBlock.bmp", fs => BitmapFileEncoder.Instance.Encode(this.CadBlockData.SampleMaskBlock, fs));

                    });
                return ActionResultValue.OK;
            }
            catch (Exception xe)
            {

                return ActionResultValue.CreateFault(-1, xe.Message, xe);
            }
        }
    }
}
