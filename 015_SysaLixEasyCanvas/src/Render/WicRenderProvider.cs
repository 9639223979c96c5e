using SysaLix.EasyCanvas.Objects;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.WIC;
using System;
using Bitmap = SharpDX.WIC.Bitmap;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;

namespace SysaLix.EasyCanvas.Render
{
    /// <summary>
    /// 使用WIC生成图像
    /// </summary>
    public sealed class WicRenderProvider : IRenderProvider
    {
        /// <summary>
        /// 输出Target
        /// </summary>
        public RenderTarget RenderTarget { get; private set; }

        /// <summary>
        /// 支持的最大图像
        /// </summary>
        public int MaximumBitmapSize { get; private set; }

        /// <summary>
        /// 渲染工厂
        /// </summary>
        public Factory RenderFactory { get; private set; }

        /// <summary>
        /// 生成的图像
        /// </summary>
        public Bitmap Bitmap { get; private set; }
        /// <summary>
        /// 是否已经准备完毕
        /// </summary>
        public bool IsReady { get; private set; } = true;
        /// <summary>
        /// 使用WIC生成图像
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public WicRenderProvider(int width, int height)
        {
            // Off-screen target: the WIC bitmap is the pixel store, so the drawing can be read
            // back without any window.
            Bitmap = new Bitmap(WICHelper.DefaultImagingFactory, width, height, SharpDX.WIC.PixelFormat.Format32bppBGR, BitmapCreateCacheOption.CacheOnLoad);
            Init();
        }
        private void Init()
        {
            // Each call creates a new factory and render target, so objects that cache
            // factory-bound resources (such as ImageObject) see a different factory and recreate
            // them.
            RenderFactory = new Factory(FactoryType.SingleThreaded, CanvasBase.DebugLevel);
            RenderTarget = new WicRenderTarget(RenderFactory, Bitmap, new RenderTargetProperties());
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Target first, since it draws into the bitmap and was made from the factory.
            RenderTarget?.Dispose();
            RenderFactory?.Dispose();
            Bitmap?.Dispose();
        }

        /// <summary>
        /// 这是离屏图像，所以不进行任何操作
        /// </summary>
        public void Present()
        {
        }

        /// <summary>
        /// 这是离屏图像，所以不进行任何操作
        /// </summary>
        /// <param name="hwnd"></param>
        public void Bind(IntPtr hwnd)
        {
        }

        /// <summary>
        /// 这是离屏图像，所以不进行任何操作
        /// </summary>
        public void Unbind()
        {
        }

        /// <summary>
        /// 重置图像大小
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void Resize(int width, int height)
        {
            // The target and factory from the previous Init are disposed here, target first since
            // it refers to the old bitmap; Init then builds a new factory and target for the
            // new size.
            RenderTarget?.Dispose();
            RenderFactory?.Dispose();
            Bitmap?.Dispose();
            Bitmap = new Bitmap(WICHelper.DefaultImagingFactory, width, height, SharpDX.WIC.PixelFormat.Format32bppBGR, BitmapCreateCacheOption.CacheOnLoad);
            Init();
        }
    }
}
