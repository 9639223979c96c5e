/*
 * Serves CAD thumbnails of material layers from <MaterialLibPath>/<material>/<layer>, through a
 * cache keyed by material and layer. A load reads MaterialConfig.json and Thumbnail.bmp into a
 * MaterialContext and reuses it until the config file's write time is newer than the cached one.
 * Callers get a clone of the cached thumbnail. DoWork idles until cancellation and then disposes
 * every cached context.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using DaldeZo.Common.Material;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using SysaLix.Service;

namespace DaldeZo.Reviewer.Services.MaterialLib
{
    /// <summary>
    /// 资料库服务: loads a material layer's config and CAD thumbnail into a MaterialContext and
    /// keeps it until MaterialConfig.json changes.
    /// </summary>
    internal sealed class MaterialLibService : ServiceComponentBase, IConfigurable, IMaterialLib4
    {
        /// <summary>
        /// Guarded by locking on itself. An entry is disposed when it is replaced or when the
        /// service stops.
        /// </summary>
        private readonly Dictionary<string, MaterialContext> _cache = new Dictionary<string, MaterialContext>();

        public ContainerItem ContainerItem { get; }

        public MaterialLibServiceConfig Config { get; } = new MaterialLibServiceConfig();

        public MaterialLibService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = new RoleDependent[0];
            RoleInterfaces = new[] { typeof(IMaterialLib4) };
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            context.ReportStatus(ServiceState.Running);
            // Nothing runs here: the service only waits for shutdown so that it can release the
            // cache.
            cancellationToken.WaitHandle.WaitOne();
            lock (_cache)
            {
                foreach (var ctx in _cache.Values)
                    ctx.Dispose();
                _cache.Clear();
            }
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType) => this;

        public IConfigData GetConfigData() => Config;

        public IActionResult ApplyConfigData() => ActionResult.OK;

        public ActionResultValue<IBitmapData> LoadCadThumbnail(string materialName, string layerName)
        {
            // A null name becomes an empty path part, so the folder falls back to the material
            // folder, or to MaterialLibPath when both names are null.
            var dir = Path.Combine(Config.MaterialLibPath, materialName ?? "", layerName ?? "");
            var configFile = new FileInfo(Path.Combine(dir, "MaterialConfig.json"));
            if (!configFile.Exists)
                return new ActionResultValue<IBitmapData>(-1, $"{configFile} Not Found");
            try
            {
                // The lock also covers the file reads, so concurrent loads run one at a time.
                lock (_cache)
                {
                    var id = $"{materialName}/{layerName}";
                    // Only the config file's time is compared, so replacing Thumbnail.bmp alone
                    // does not trigger a reload.
                    if (!_cache.TryGetValue(id, out var ctx) || ctx.DataTime < configFile.LastWriteTime)
                    {
                        var data = MaterialConfigData.FromJsonFile(configFile.FullName);
                        data.MaterialName = materialName;
                        data.LayerName = layerName;
                        using (var fs = new FileStream(Path.Combine(dir, "Thumbnail.bmp"), FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (var bmp = (Bitmap)Image.FromStream(fs))
                        {
                            // Reached only after the new config and bitmap have been read, so a
                            // failed read leaves the old entry in the cache.
                            ctx?.Dispose();
                            ctx = new MaterialContext(data, bmp.CloneData(true), null, configFile.LastWriteTime);
                            _cache[id] = ctx;
                        }
                    }
                    // The caller gets a clone, so it can dispose it while the cache keeps its own
                    // copy.
                    return new ActionResultValue<IBitmapData>(ctx.CadThumbnail.CloneData());
                }
            }
            catch (Exception ex)
            {
                return new ActionResultValue<IBitmapData>(-1, ex.Message, ex);
            }
        }
    }
}
