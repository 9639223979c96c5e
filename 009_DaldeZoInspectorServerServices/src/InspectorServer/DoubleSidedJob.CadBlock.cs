using System;
using System.Drawing;
using DaldeZo.Core.Blocks;
using DaldeZo.Device;
using SysaLix.Imaging;
using Utility;

namespace DaldeZo.InspectorServer.Services.InspectorServer
{
    /// <summary>
    /// CAD block 数据
    /// </summary>
    public readonly struct CadBlockData : IDisposable
    {
        public CadBlockData(IBitmapData cadBlock, IBitmapData cadMaskBlock, BitmapData sampleMaskBlock, PointF cadBlockCenter, float cadBlockAngle)
        {
            SampleMaskBlock = sampleMaskBlock;
            CadMaskBlock = cadMaskBlock;
            CadBlockCenter = cadBlockCenter;
            CadBlockAngle = cadBlockAngle;

            CadBlock = cadBlock;
            // The size is captured from cadBlock at construction; a null cadBlock gives an empty size.
            CadBlockSize = cadBlock != null ? new Size(cadBlock.Width, cadBlock.Height) : Size.Empty;
        }

        /// <summary>
        /// 尺寸
        /// </summary>
        public Size CadBlockSize { get; }

        /// <summary>
        /// 图像
        /// </summary>
        public IBitmapData CadMaskBlock { get; }

        /// <summary>
        /// 中心
        /// </summary>
        public PointF CadBlockCenter { get; }

        public float CadBlockAngle { get; }
        
        public BitmapData SampleMaskBlock { get; }

        public IBitmapData CadBlock { get; }
        
        /// <summary>
        /// This disposes all three images. Because this is a struct, copies share the same images,
        /// so only one copy should be disposed.
        /// </summary>
        public void Dispose() 
        { 
            CadMaskBlock?.Dispose();
            CadBlock?.Dispose();
            SampleMaskBlock?.Dispose();
        }
    }
}
