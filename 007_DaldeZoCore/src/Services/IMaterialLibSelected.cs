/*
 * Material library role that also tracks which materials are selected, reloads the whole library
 * or one material and layer, and matches a board thumbnail against the library. Detect takes a
 * detection method and reports the matched config, outbox rectangle and angle, match rates and a
 * blank flag through out parameters. SpecifyDetect checks one named material and layer with a
 * given rotation instead. Both take a CancellationToken so a match can be stopped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Service;
using DaldeZo.Common.Material;
using Utility;



namespace DaldeZo.Core.Services
{
    public interface IMaterialLibSelected : IMaterialLibManager, IMaterialLib, IRoleInterface 
    {
        /// <summary>
        /// 被AI-AOI测试机所选中AI材料库
        /// </summary>
        ThreadSafeBindingList<MaterialNameItem> MaterialSelectedItems { get; set; }

        /// <summary>
        /// Read-only view of the selection, next to the settable thread-safe list and the
        /// array-taking SetSelectedItems.
        /// </summary>
        IReadOnlyList<MaterialNameItem> SelectedItems { get; }

        void ShowControlPanel();

        void SetSelectedItems(MaterialNameItem[] items);


        /// <summary>
        /// 重新加载AI材料库
        /// </summary>
        ActionResultValue ReloadLib();

        /// <summary>
        /// 重新加载指定AI材料库
        /// </summary>
        ActionResultValue Reload(string materialName, string layerName);

        /// <summary>
        /// 检测整板分类采样
        /// </summary>
        ActionResultValue<ClassifySampleResult> Detect(
            DetectMethod detectMethod,
            IBitmapData thumbnail, ColorExtractParam colorExtractParam,
            out MaterialConfigData matchData,
            out System.Drawing.Rectangle thumbnailOutbox,
            out float outboxAngle,
            out float labelMatchRate,
            out float fullMatchRate,
            out bool isBlank, CancellationToken token);

        /// <summary>
        /// 检测整板特征值（用于指定检测材料）
        /// </summary>
        /// <param name="rotation">轮询方向</param>
        ActionResultValue<ClassifySampleResult> SpecifyDetect(
            string materialName, string layerName,
            IBitmapData thumbnail, ColorExtractParam colorExtractParam,
            SpecifiedRotation rotation,
            out MaterialConfigData matchData,
            out System.Drawing.Rectangle thumbnailOutbox,
            out float outboxAngle,
            out float fullMatchRate,
            out bool isBlank,
            CancellationToken token);

        event EventHandler LibItemsChanged;
    }
}
