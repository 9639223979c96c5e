/*
 * Provides material contexts from a folder tree laid out as library root, material name, then
 * layer, each holding MaterialConfig.json, Thumbnail.bmp, a full raw image and an optional
 * DrillList.bin. GetMaterialContext reads and validates the config, then returns a cached context
 * unless the config file was written after it was built; otherwise it loads the images and drill
 * list into a new cached context. Contexts reported by the cache's ItemRemoved event are disposed.
 * DoWork must run first: it stores the ServiceContext that LoadCadRaw logs through and sets the
 * cache limit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Threading;
using System.Windows.Forms.Design;
using DaldeZo.Common.Material;
using DaldeZo.Core;
using SysaLix.Briterio;
using SysaLix.Briterio.Utility;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using SysaLix.Service;
using Newtonsoft.Json;

namespace DaldeZo.InspectorServer.Services.MaterialLib
{
    /// <summary>
    /// 资料库服务
    /// </summary>
    internal sealed class MaterialLibService : ServiceComponentBase, IConfigurable, IMaterialLib2
    {
        public ContainerItem ContainerItem { get; }

        public MaterialLibService(ContainerItem containerItem)
        {
            _cache.ItemRemoved += OnItemRemoved;
            this.ContainerItem = containerItem;
            this.DependencyInterface = new RoleDependent[0];
            this.RoleInterfaces = new[] { typeof(IMaterialLib2) };

        }

        private void OnItemRemoved(object sender, MaterialContext e)
        {
            e?.Dispose();
        }

        /// <summary>
        /// Keyed by the material's FullName; the limit of 5 holds only until DoWork or
        /// ApplyConfigData sets MaxCacheCount.
        /// </summary>
        private readonly Cache<string, MaterialContext> _cache = new Cache<string, MaterialContext>(5);

        public MaterialLibServiceConfig Config { get; } = new MaterialLibServiceConfig();

        private ServiceContext _context;
        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;
            _cache.MaxCount = this.Config.MaxCacheCount;
            // A missing library folder ends the service with code -1 before RUN is reported.
            DirectoryInfo fi = new DirectoryInfo(Config.MaterialLibPath);
            if (!fi.Exists)
            {
                _context.OutputMessage("资料文件夹不存在 " + fi.FullName);
                return new ActionResult(-1, "资料文件夹不存在 " + fi.FullName);
            }
            context.ReportStatus(ServiceState.RUN);
            // The service has no loop work of its own; it stays running, checking for cancellation
            // once a second, while callers use the interface methods.
            while (!cancellationToken.IsCancellationRequested)
            {
                Thread.Sleep(1000);
            }
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType)
        {
            return this;
        }
        #region IConfigurable
        public IConfigData GetConfigData()
        {
            return this.Config;
        }
        public IActionResult ApplyConfigData()
        {
            // Lets a changed cache limit take effect without restarting the service.
            _cache.MaxCount = this.Config.MaxCacheCount;
            return ActionResult.OK;
        }
        #endregion

        #region IMaterialLib

        public ActionResult<MaterialContext> GetMaterialContext(MaterialNameItem materialName)
        {
            // The config is read and validated on every call, even when a cached context exists,
            // because its file write time decides whether the cache entry is still current.
            var dataRes = GetMaterialData(materialName.Name, materialName.Layer, out var writeTime);
            if (!dataRes.Success) return new ActionResult<MaterialContext>(dataRes);
            var data = dataRes.Data;
            var validateRes = data.Validate();
            if (!validateRes.Success) return new ActionResult<MaterialContext>(validateRes);

            if (_cache.TryGetValue(materialName.FullName, out var ctx))
            {
                // A context built from a config last written at time T is reused while the file
                // still reports T; after a rewrite the newer write time fails this test and the
                // entry is removed and rebuilt.
                if (ctx.DataTime >= writeTime) return new ActionResult<MaterialContext>(ctx);
                _cache.Remove(materialName.FullName);
            }
            var cadRes = LoadCadThumbnail(materialName.Name, materialName.Layer);
            if (!cadRes.Success) return new ActionResult<MaterialContext>(cadRes);

            var ruler = cadRes.Data;
            var rawRes = LoadCadRaw(materialName.Name, materialName.Layer);
            if (!rawRes.Success) return new ActionResult<MaterialContext>(rawRes);
            // Defaults used when the material has no DrillList.bin: an empty parameter array and a
            // count of 0.
            var sideFilpDef = new int[0];
            var sideFilpCount = 0;
            var numListFileName = Path.Combine(Config.MaterialLibPath, string.Format("{0}", materialName.Name), materialName.Layer ?? "", @"DrillList.bin");
            if (File.Exists(numListFileName))
            {
                sideFilpDef = DrillDataTool.LoadParamArray(numListFileName, out sideFilpCount);
            }
            ctx = new MaterialContext(data, ruler, rawRes.Data, writeTime) { DrillParam = sideFilpDef, DrillCount = sideFilpCount };
            // Only fully loaded contexts reach the cache; every failed step above returns early
            // with that step's fault.
            _cache.TryAdd(materialName.FullName, ctx);
            return new ActionResult<MaterialContext>(ctx);
        }

        /// <summary>
        /// Returns the default DateTime as write time when the file is missing or unreadable. The
        /// parsed data gets its material and layer names from the arguments, and a null name or
        /// layer becomes an empty path segment.
        /// </summary>
        private ActionResult<MaterialConfigData> GetMaterialData(string materialName, string layerName, out DateTime lastWriteTime)
        {
            var dir = Path.Combine(Config.MaterialLibPath, materialName ?? "", layerName ?? "");
            var fi = new FileInfo(Path.Combine(dir, "MaterialConfig.json"));
            lastWriteTime = default(DateTime);
            if (!fi.Exists) return new ActionResult<MaterialConfigData>(-1, $"{fi} Not Found");
            try
            {
                var data = MaterialConfigData.FromJsonFile(fi.FullName);
                data.MaterialName = materialName;
                data.LayerName = layerName;
                lastWriteTime = fi.LastWriteTime;
                return new ActionResult<MaterialConfigData>(data);
            }
            catch (Exception xe)
            {
                return new ActionResult<MaterialConfigData>(-1, $"{fi} Content Error", xe);
            }
        }

        private ActionResult<IBitmapData> LoadCadThumbnail(string materialName, string layerName)
        {
            var dir = Path.Combine(Config.MaterialLibPath, materialName ?? "", layerName ?? "");
            var ruleFileName = Path.Combine(dir, "Thumbnail.bmp");
            try
            {
                // CloneData(true) runs inside the using blocks because the stream and Bitmap are
                // disposed on exit; any failure, including a missing file, becomes a -1 fault.
                using (var fs = new FileStream(ruleFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var bmp = (Bitmap)Bitmap.FromStream(fs))
                {
                    return new ActionResult<IBitmapData>(bmp.CloneData(true));
                }
            }
            catch (Exception xe)
            {
                return new ActionResult<IBitmapData>(-1, xe.Message, xe);
            }
        }

        /// <summary>
        /// Prefers Full.raw.gz, whose size and pixel format come from Full.raw.info, and falls back
        /// to Full.raw only when no compressed file exists. ParseInfoFile runs outside the try, so
        /// its exceptions reach the caller.
        /// </summary>
        private unsafe ActionResult<IBitmapData> LoadCadRaw(string materialName, string layerName)
        {
            var dir = Path.Combine(Config.MaterialLibPath, materialName??"", layerName??"");
            string rawFileNameGz = Path.Combine(dir, @"Full.raw.gz");                        
            string rawFileName;
            if (File.Exists(rawFileNameGz))
            {
                var info = LBTRawFile.ParseInfoFile(Path.Combine(dir, @"Full.raw.info"));
                try
                {
                    var bit = new BitmapData(info.Width, info.Height, info.PixelFormat, false);
                    _context.OutputMessage("解压资料图像->" + rawFileNameGz);
                    // Decompressed bytes go straight into the bitmap's pixel buffer; the stream's
                    // capacity is DataLength, so data longer than the buffer throws and ends in
                    // the catch below.
                    using (var fi = CompressHelper.Decompress(rawFileNameGz))
                    using (var um = new UnmanagedMemoryStream((byte*)bit.Scan0, bit.DataLength, bit.DataLength, FileAccess.Write))
                    {
                        fi.CopyTo(um);
                        _context.OutputMessage("解压资料图像完成");
                        return new ActionResult<IBitmapData>(bit);
                    }
                }
                catch
                {
                    _context.OutputMessage("解压资料图像失败->" + rawFileNameGz, MessageLevel.Fault);
                    return new ActionResult<IBitmapData>(-1, "解压资料图像失败");
                }
            }
            rawFileName = Path.Combine(dir, @"Full.raw");                        
            if (File.Exists(rawFileName))
            {
                _context.OutputMessage("加载资料图像->" + rawFileName);
                using (var bmps = FileHelper.OpenLBTRawFileStream(rawFileName))
                {
                    var ret = bmps.CloneData(true);
                    _context.OutputMessage("加载资料图像完成");
                    return new ActionResult<IBitmapData>(ret);
                }
            }
            else return new ActionResult<IBitmapData>(-1, "Full.raw文件不存在");
        }

        #endregion
    }
}
