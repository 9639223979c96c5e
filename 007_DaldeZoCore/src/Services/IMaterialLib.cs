/*
 * Read side of the material library. Each lookup is keyed by material name plus layer name and
 * returns config data, a CAD thumbnail or full image, or a version time. GetMaterialList, IsReady
 * and the ReloadLibReady event sit beside these lookups.
 */
using DaldeZo.Common.Material;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Service;
using System;
using Utility;

namespace DaldeZo.Core.Services
{
    public interface IMaterialLib : IRoleInterface
    {
        bool IsReady { get; }

        ActionResultValue<MaterialConfigData> GetMaterialData(string materialName, string layerName);

        MaterialNameItem[] GetMaterialList();

        ActionResultValue<IBitmapData> LoadCadThumbnail(string materialName, string layerName);

        ActionResultValue<IBitmapData> LoadCadFull(string materialName, string layerName);

        ActionResultValue<DateTime> GetVerTime(string materialName, string layerName);

        event EventHandler ReloadLibReady;
    }
}
