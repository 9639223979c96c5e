/*
 * Renders into a window through a Direct2D HWND render target, made from one factory held for the
 * object's lifetime. Bind replaces any earlier target with one for the given window, using
 * premultiplied BGRA pixels. Resize resizes that target, and Present does nothing because an HWND
 * render target shows its drawing when drawing ends. Unbind disposes the target and clears
 * IsReady; Dispose also disposes the factory.
 */
using SharpDX.Direct2D1;
using System;
using PixelFormat = SharpDX.Direct2D1.PixelFormat;
using Factory = SharpDX.Direct2D1.Factory;
using AlphaMode = SharpDX.Direct2D1.AlphaMode;
using SharpDX.DXGI;
using SharpDX;

namespace SysaLix.EasyCanvas.Render
{
    /// <summary>
    /// 绑定到窗口的绘图类
    /// </summary>
    public sealed class WindowRender : IRenderProvider
    {
        /// <summary>
        /// Created with the object and disposed only in Dispose, so targets from later Bind calls
        /// share it.
        /// </summary>
        private readonly Factory _factory = new Factory();
        /// <summary>
        /// 兼容的像素格式
        /// </summary>
        public static PixelFormat CompatiblePixelFormat = new PixelFormat(Format.B8G8R8A8_UNorm,
                                                                          AlphaMode.Premultiplied);
        private WindowRenderTarget _renderTarget;
        /// <summary>
        /// 绘图对象
        /// </summary>
        public RenderTarget RenderTarget
        {
            get
            {
                // Null before Bind and after Unbind.
                return _renderTarget;
            }
        }
        /// <summary>
        /// 最大像素
        /// </summary>
        public int MaximumBitmapSize => RenderTarget.MaximumBitmapSize;
        /// <summary>
        /// 释放画布绘图
        /// </summary>
        public void Unbind()
        {
            _renderTarget?.Dispose();
            _renderTarget = null;
            IsReady = false;
        }
        /// <summary>
        /// 重设画布大小
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void Resize(int width, int height)
        {
            try
            {
                // Does nothing when not bound. A failed resize clears IsReady instead of throwing,
                // and the target stays in place.
                _renderTarget?.Resize(new Size2(width, height));
            }
            catch (Exception)
            {
                IsReady = false;
            }
        }
        /// <summary>
        /// 是否已经准备好
        /// </summary>
        public bool IsReady { get; private set; }

        /// <summary>
        /// 主要的显示方法
        /// </summary>
        public void Present()
        {
           
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            Unbind();
            _factory?.Dispose();
        }
        /// <summary>
        /// 绑定窗口开始绘图
        /// </summary>
        /// <param name="hwnd"></param>
        public void Bind(IntPtr hwnd)
        {
            // An earlier target is disposed first, so rebinding to another window leaves a single
            // target.
            Unbind();
            var renderProperties = new RenderTargetProperties(CompatiblePixelFormat);
            var hwndRenderProperties = new HwndRenderTargetProperties()
            {
                Hwnd = hwnd,
                PresentOptions = PresentOptions.Immediately
            };
            _renderTarget = new WindowRenderTarget(_factory, renderProperties, hwndRenderProperties);
            IsReady = true;


        }

    }
}
