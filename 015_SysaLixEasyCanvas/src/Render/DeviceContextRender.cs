/*
 * Renders Direct2D into a window through a Direct3D 11 hardware device and a DXGI swap chain.
 * InitDevice creates the device objects once; Bind creates the swap chain, the Direct2D device and
 * context for a window, and targets a Bitmap1 over the back buffer. Resize rebuilds the back
 * buffer, Present shows it with sync interval 1, and Unbind releases the per-window objects.
 * Dispose also releases the device objects and lets InitDevice run again.
 */
using SysaLix.EasyCanvas.Objects;
using SharpDX.Direct2D1;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using Device = SharpDX.Direct3D11.Device;
using Device1 = SharpDX.Direct3D11.Device1;
using DeviceContext = SharpDX.Direct2D1.DeviceContext;
using Factory = SharpDX.DXGI.Factory;

namespace SysaLix.EasyCanvas.Render
{
    /// <summary>
    /// 适用于DeviceContext的适配器
    /// </summary>
    public sealed class DeviceContextRender : IRenderProvider
    {
        /// <summary>
        /// These four fields are created once by InitDevice and stay alive across Bind and Unbind
        /// calls.
        /// </summary>
        private Device _defaultDevice;
        private Device1 _d3dDevice;
        private SharpDX.DXGI.Device _dxgiDevice;
        private Factory _factory;
        /// <summary>
        /// These fields are per-window and are replaced on each Bind.
        /// </summary>
        private SwapChain _swapChain;
        private Surface _surface;
        private SharpDX.Direct2D1.Device _d2dDevice;
        private DeviceContext _d2dContext;
        /// <summary>
        /// 输出的绘图对象
        /// </summary>
        public SharpDX.Direct2D1.RenderTarget RenderTarget => _d2dContext;
        /// <summary>
        /// Direct2D支持的最大图像宽高
        /// </summary>
        public int MaximumBitmapSize => RenderTarget.MaximumBitmapSize;
        /// <summary>
        /// 显示的Bitmap
        /// </summary>
        public Bitmap1 TargetBitmap { get; private set; }
        /// <summary>
        /// 是否已经准备完毕
        /// </summary>
        public bool IsReady { get; private set; }
        /// <summary>
        /// Guards InitDevice so repeated binds reuse the same devices until Dispose clears it.
        /// </summary>
        private bool _deviceInit = false;
        /// <summary>
        /// 显示视频图像
        /// </summary>
        public void Present() => _swapChain?.Present(1, PresentFlags.None);
        /// <summary>
        /// 初始化D3D设备
        /// </summary>
        public void InitDevice()
        {
            //These are the 3 Base objects for DirectX11
            if (_deviceInit) return;
            // BGRA support on the Direct3D device is needed for Direct2D to draw on its surfaces.
            _defaultDevice = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport);
            _d3dDevice = _defaultDevice.QueryInterface<Device1>();
            _dxgiDevice = _d3dDevice.QueryInterface<SharpDX.DXGI.Device>();
            // The factory is taken from the device's adapter, so the swap chain is created by the
            // factory that owns the device.
            _factory = _dxgiDevice.GetParent<Adapter>().GetParent<Factory>();
            _deviceInit = true;
        }
        /// <summary>
        /// 绑定句柄并开始2D绘图
        /// </summary>
        /// <param name="hwnd"></param>
        public void Bind(IntPtr hwnd)
        {
            // InitDevice does nothing when it has already run, and Unbind releases a previous
            // window's objects, so Bind can be called again.
            InitDevice();
            Unbind();
            // A width and height of 0 make DXGI use the window's client size. The single buffer
            // uses the Discard swap effect.
            _swapChain = new SwapChain(_factory, _d3dDevice, new SwapChainDescription()
            {
                OutputHandle = hwnd,
                IsWindowed = true,
                BufferCount = 1,
                Usage = Usage.RenderTargetOutput,
                SampleDescription = new SampleDescription(1, 0),
                SwapEffect = SwapEffect.Discard,
                ModeDescription = new ModeDescription(
               0, 0,
               new Rational(60, 1),
               Format.B8G8R8A8_UNorm)
            });//Create a SwapChain from a Win32 control
            _d2dDevice= new SharpDX.Direct2D1.Device(_dxgiDevice);
            _d2dContext = new DeviceContext(_d2dDevice, DeviceContextOptions.None);
            _surface = Surface.FromSwapChain(_swapChain, 0);
            // The context draws into a bitmap over back buffer 0, and Present then shows it.
            _d2dContext.Target=TargetBitmap = new Bitmap1(_d2dContext, _surface);
            IsReady = true;
        }
        /// <summary>
        /// 重设画布大小
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void Resize(int width, int height)
        {
            // Before Bind there is no context, so the call does nothing.
            if (_d2dContext == null) return;
            // The target, bitmap and surface are released first, because the swap chain cannot
            // resize its buffers while they are still referenced.
            _d2dContext.Target = null;
            TargetBitmap?.Dispose();
            _surface?.Dispose();
            // Zero sizes take the window's current client size, and Format.Unknown keeps the
            // existing format.
            _swapChain.ResizeBuffers(1, 0, 0, Format.Unknown, SwapChainFlags.None);
            _surface = Surface.FromSwapChain(_swapChain, 0);
            _d2dContext.Target = TargetBitmap = new Bitmap1(_d2dContext, _surface);
        }
        /// <summary>
        /// 释放绘图
        /// </summary>
        public void Unbind()
        {
            // IsReady is cleared first so drawing code stops before the objects are released.
            IsReady = false;
            _d2dContext?.Dispose();
            _d2dContext = null;
            TargetBitmap?.Dispose();
            TargetBitmap = null;
            _surface?.Dispose();
            _surface = null;
            _d2dDevice?.Dispose();
            _d2dDevice = null;
            _swapChain?.Dispose();
            _swapChain = null;
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Unbind runs first so the per-window objects are released before the device objects
            // they were built on.
            Unbind();
            _defaultDevice?.Dispose();
            _d3dDevice?.Dispose();
            _dxgiDevice?.Dispose();
            _factory?.Dispose();
            // Clearing the flag lets a later InitDevice or Bind create the devices again.
            _deviceInit = false;
        }
    }
}
