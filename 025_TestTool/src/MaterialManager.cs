/*
 * Loads a library of materials from disk and classifies sample images against it. Load clears the
 * library, then hands each directory two levels below MaterialFolder (one per lot and material) to
 * a background queue that runs LoadMaterialInfo on it, and ProgressChanged carries that job so a
 * view can follow it. Each material needs a MaterialConfig.json and a Thumbnail.bmp, from which a
 * layer with its OCR area, colour and outer box is built and added. ClassifySample then matches an
 * image against the loaded layers, with optional OCR and colour extraction.
 */
using DaldeZo.Common.Material;
using SysaLix.Briterio.Threading;
using SysaLix.Common;
using SysaLix.EasyCanvas.Shapes;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Utility;
using Rectangle = System.Drawing.Rectangle;

namespace TestTool
{
    class MaterialManager 
    {
        public Utility.MaterialLib MaterialLib { get; }
        IOcrProvider _ocrProvider = null;

        /// <summary>
        /// Resolved against the working directory when the manager is built, so it follows where
        /// the process was started.
        /// </summary>
        public DirectoryInfo MaterialFolder { get; } = new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "MaterialLib"));

        public Config Config { get; } = new();

        public MaterialManager()
        {
            MaterialLib = new Utility.MaterialLib(new[] { 10 }, Utility.UseBoardSide.MaterialDefined, false);
        }

        public DialogResult ShowConfig()
        {
            return new FormPropertyGrid(Config).ShowDialog();
        }
        public void Load()
        {
            // With no material folder the library is left as it was, not cleared.
            if (!MaterialFolder.Exists) return;
            MaterialLib.Clear();
            // Clearing comes first so layers from an earlier load do not remain, and the directory
            // list is read here, before the job starts.
            _job = new BlockingQueueTask<DirectoryInfo>(MaterialFolder.GetDirectories()
                .SelectMany(d => d.GetDirectories()),
                (_, subDir, token) => LoadMaterialInfo(subDir.FullName));
            _job.Start();
            // The event fires once, right after the start, and hands over the job itself as the
            // progress view.
            OnProgressChanged(_job);
        }

        /// <summary>
        /// The OCR provider is only created and passed when useOcr is set, and the call cannot be
        /// cancelled.
        /// </summary>
        public ActionResultValue<Utility.ClassifySampleResult> ClassifySample(BitmapData adp, Utility.ColorExtract? colorExtract, bool useOcr) 
                            => MaterialLib.ClassifySample(adp, MaterialLib.BlankThresh, useOcr? GetOcr() : null, useOcr, ToLayerColor(colorExtract), CancellationToken.None);

        /// <summary>
        /// A colour extraction (a channel and its threshold) as the single-channel layer colour;
        /// none, or an empty one, leaves each layer its own colour.
        /// </summary>
        static CopperLayerColor? ToLayerColor(Utility.ColorExtract? colorExtract)
        {
            if (colorExtract is not { IsEmpty: false } extract) return null;
            var v = (byte)Math.Min(255, extract.Thresh);
            // For example, channel 1 with Thresh 300 clamps to 255 and gives V1=0, V2=255, V3=0;
            // any channel from 2 up lands in V3.
            return new CopperLayerColor { V1 = extract.Channel == 0 ? v : (byte)0, V2 = extract.Channel == 1 ? v : (byte)0, V3 = extract.Channel >= 2 ? v : (byte)0 };
        }
        /// <summary>
        /// Loads one material directory laid out as lot/material, and returns a fault rather than
        /// throwing for a missing file, unreadable JSON or a missing number area; any thrown error
        /// is also caught and returned as a fault.
        /// </summary>
        ActionResultValue LoadMaterialInfo(string subDir)
        {
            try
            {
                DirectoryInfo mainDir = new(subDir);
                string? lot = mainDir.Parent?.Name;
                string? material = Path.GetFileName(subDir);

                string fileJson = Path.Combine(subDir, "MaterialConfig.json");
                if (!File.Exists(fileJson))
                {
                    string err = lot + " " + material + " " + "缺少参数";
                    return new ActionResultValue(-1, err);
                }

                string thumbPath = Path.Combine(subDir, "Thumbnail.bmp");
                if (!File.Exists(thumbPath))
                {
                    string err = lot + " " + material + " " + "缺少缩略图";
                    return new ActionResultValue(-1, err);
                }

                var paramMaterial = JsonConvert.DeserializeObject<MaterialConfigData>(File.ReadAllText(fileJson));
                if (paramMaterial == null)
                {
                    string err = "解析数据文件失败";
                    return new ActionResultValue(-1, err);
                }

                if (paramMaterial.MaterialNoArea == null)
                {
                    string err = lot + "/" + material + " " + "缺少板号识别区 ";
                    return new ActionResultValue(-1, err);
                }

                string filename = paramMaterial.OriginalFullName;
                var thumb = LoadBitmapData(thumbPath);
                Rectangle ocrArea = paramMaterial.MaterialNoArea.ToRectangle(0.1f);
                var layer = new Utility.LayerItem(lot, material, filename, thumb, ocrArea, paramMaterial.UseBoardSide);
                // The layer's copper colour is the material's colour extraction, as the inspector
                // server reads it (one channel's gray value, or three values with tolerances).
                var color = paramMaterial.ColorExtractParam ?? new ColorExtractParam();
                // Anything other than ColorType.Color is read as one channel and gray value; when
                // that extract is empty, the layer gets the default colour.
                layer.LayerColor = color.ColorType == ColorType.Color
                    ? new CopperLayerColor { V1 = color.ColorValue1, V2 = color.ColorValue2, V3 = color.ColorValue3, Err1 = color.ErrValue1, Err2 = color.ErrValue2, Err3 = color.ErrValue3 }
                    : ToLayerColor(new Utility.ColorExtract(color.SelectedChannel, color.GrayValue)) ?? default;
                // With no stored thumbnail outbox, the outer box and its angle are measured on the
                // thumbnail, and the box is scaled up by 10 into full-size coordinates.
                if (paramMaterial.ThumbnailOutbox.IsEmpty)
                {
                    using Bitmap bitmap = layer.ThumbGray8Src.AsBitmap();
                    Utility.Tools.getOutBox(bitmap, 10, out var outbox, out var angle);
                    paramMaterial.Outbox = new Rectangle(outbox.X * 10, outbox.Y * 10, outbox.Width * 10, outbox.Height * 10);
                    paramMaterial.OutboxAngle = angle;
                }

                // The full-size box is scaled back to the thumbnail with integer division, so an
                // Outbox of (125, 40, 803, 610) becomes (12, 4, 80, 61).
                layer.OutBoxThumbnail = new Rectangle(paramMaterial.Outbox.X / 10, paramMaterial.Outbox.Y / 10, paramMaterial.Outbox.Width / 10, paramMaterial.Outbox.Height / 10);
                layer.OutBoxAngle = paramMaterial.OutboxAngle;
                // Retries with no pause until the library accepts the layer.
                while (!MaterialLib.TryAddOrUpdateLayer(layer))
                {
                }

                return ActionResultValue.OK;

            }
            catch (Exception e)
            {
                string err = "加载资料出错：" + e.Message;
                return new ActionResultValue(-1, err);
            }
        }
        /// <summary>
        /// The file is opened shared for reading and copied to memory, so its handle is closed when
        /// the method returns; the result is cloned from the bitmap before that bitmap is disposed.
        /// </summary>
        private BitmapData LoadBitmapData(string thumbPath)
        {
            using var fw = new FileStream(thumbPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var toStream = new MemoryStream();
            fw.CopyTo(toStream);
            toStream.Position = 0;
            using Bitmap bmp = Bitmap.FromStream(toStream) as Bitmap;
            return bmp.CloneData(true);
        }
        /// <summary>
        /// Creates an OcrProvider on first use and reuses it for this manager's later calls.
        /// </summary>
        IOcrProvider GetOcr()
        {
            if (_ocrProvider == null) _ocrProvider = new OcrProvider();
            return _ocrProvider;
        }
        public event EventHandler<IProgressView> ProgressChanged;
        BlockingQueueTask<DirectoryInfo> _job;
        protected virtual void OnProgressChanged(IProgressView e)
        {
            ProgressChanged?.Invoke(this, e);
        }
    }
}
