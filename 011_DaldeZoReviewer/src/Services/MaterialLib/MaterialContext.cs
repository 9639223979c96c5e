/*
 * Bundles a material layer's configuration with its CAD thumbnail and raw bitmaps. It owns both
 * bitmaps and releases them in Dispose.
 */
using DaldeZo.Common.Material;
using SysaLix.Imaging;
using System;

namespace DaldeZo.Reviewer.Services.MaterialLib
{
    public sealed class MaterialContext: IDisposable
    {
        public MaterialContext(MaterialConfigData configData, IBitmapData cadThumbnail, IBitmapData cadRaw, DateTime dataTime)
        {
            // The Id joins the material and layer names, so material "A" with layer "Top" gives
            // "A/Top".
            Id = $"{configData.MaterialName}/{configData.LayerName}";
            ConfigData = configData;
            CadThumbnail = cadThumbnail;
            CadRaw = cadRaw;
            DataTime = dataTime;
        }

       
        /// <summary>
        /// The timestamp is left out of JSON serialization.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime DataTime { get; }

        public IBitmapData CadThumbnail { get; }

        public IBitmapData CadRaw { get; }
        public Utility.OutBox CadRawOutbox { get; }
        public MaterialConfigData ConfigData { get; }
        public string Id { get; }
        public void Dispose()
        {
            CadThumbnail?.Dispose();
            CadRaw?.Dispose();
        }
    }
}
