/*
 * Holds one material layer's settings, taken from its configuration, together with its grayscale
 * thumbnail. Names and the label area are copied once in the constructor, and the object owns the
 * thumbnail, so disposing it releases that image.
 */
#nullable enable

using DaldeZo.Common.Material;
using SysaLix.Imaging;
using System;
using System.Drawing;

namespace TestTool.MaterialLibTest
{
    internal class LayerItemData : IDisposable
    {
        public string FullName { get; }
        public string Name { get; }
        public string Layer { get; }
        public int PromotePrecise { get; }

        public IBitmapData ThumbGray8 { get; }
        public Rectangle LabelRect { get; }
        public Rectangle LabelMask { get; }
        public bool UseBoardSide { get; }
        public MaterialConfigData MaterialConfig { get; }
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// 原始的材料图层名称
        /// </summary>
        public string OriginalFullName { get; }

        public LayerItemData(MaterialConfigData materialConfig, IBitmapData thumbGray8)
        {
            ///获取当前材料对象
            this.MaterialConfig = materialConfig;
            Name = materialConfig.MaterialName;
            Layer = materialConfig.LayerName;
            // Material and layer names are joined with a slash, so material "A" with layer "B"
            // gives "A/B".
            FullName = materialConfig.MaterialName + "/" + materialConfig.LayerName;
            ThumbGray8 = thumbGray8;
            // When the config has no MaterialNoArea, LabelRect stays the empty default rectangle.
            LabelRect = materialConfig.MaterialNoArea?.ToRectangle(0.1f) ?? default;
            ///使用板子打印面标记
            this.UseBoardSide = materialConfig.UseBoardSide;
            LabelMask = default;
            OriginalFullName = materialConfig.OriginalFullName;
            // A blank or whitespace original name falls back to the joined FullName.
            if (string.IsNullOrWhiteSpace(OriginalFullName))
            {
                OriginalFullName = FullName;
            }
        }

        /// <summary>
        /// Disposes the thumbnail handed to the constructor, so callers must not use that bitmap
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)ThumbGray8)?.Dispose();
            IsDisposed = true;
        }
    }

}
