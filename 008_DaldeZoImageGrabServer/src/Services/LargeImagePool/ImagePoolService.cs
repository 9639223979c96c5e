/*
 * Serves images from a shared pool to other services that ask for IImagePoolService. DoWork builds
 * the pool from Config and stores it in _imagePool. It then reports Ready and keeps the pool alive
 * until cancellation. After that it clears the field, and the using block disposes the pool.
 * TryGet reads the field once and hands out an image only while a pool exists that matches the
 * request.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

using SysaLix.Common;
using SysaLix.Briterio.Utility;
using SysaLix.Imaging;
using SysaLix.Service;

using DaldeZo.Core;

namespace DaldeZo.ImageGrabServer.Services.LargeImagePool
{
    internal sealed class ImagePoolService : ServiceComponentBase, IConfigurable, IControlPanel, IImagePoolService
    {
        private ServiceContext _context;
        public ContainerItem ContainerItem { get; }
        public ImagePoolConfig Config { get; } = new ImagePoolConfig();
        private DaldeZo.Core.ImagePool _imagePool = null;

        public ImagePoolService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            DependencyInterface = Array.Empty<RoleDependent>();
            RoleInterfaces = new Type[] { typeof(IImagePoolService) };
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            _context = context;
            _context.OutputMessage("创建缓冲区图像");
            // Every pool image is created as BGR_8U, so TryGet turns down a request for any other
            // pixel format.
            using (DaldeZo.Core.ImagePool pool = new DaldeZo.Core.ImagePool(Config.Count, Config.Width, Config.Height, PixelFormatInfo.BGR_8U, Config.AllowCreateNew))
            {
                _imagePool = pool;
                _context.ReportStatus(ServiceState.Ready);
                while (!cancellationToken.IsCancellationRequested)
                {
                    Thread.Sleep(1000);
                }
                // The field is cleared before the using block disposes the pool. New TryGet calls
                // then see null and return false instead of reaching a disposed pool.
                _imagePool = null;
                return ActionResult.OK;
            }
        }

        /// <summary>
        /// Returns this object whatever interface type is asked for.
        /// </summary>
        public override IRoleInterface GetInterface(Type interfaceType)
        {
            return this;
        }

        public IConfigData GetConfigData()
        {
            return Config;
        }

        public IActionResult ApplyConfigData()
        {
            return ActionResult.OK;
        }

        public IActionResult ShowControlPanel(ServiceContext context)
        {
            return ActionResult.OK;
        }


        public bool TryGet(int width, int height, PixelFormatInfo pixelFormat, out IBitmapData bitmapData)
        {
            bitmapData = null;
            // Null until DoWork creates the pool and again once it ends. Calls made then return
            // false instead of throwing.
            var pool = _imagePool;
            if (pool == null) return false;
            // The request only has to fit inside the pool image. With a 4096x2048 pool, a
            // 4000x2048 request goes on, but a 4096x3000 request returns false.
            if (pool.Width < width || pool.Height < height) return false;
            if (pool.PixelFormat != pixelFormat) return false;
            return pool.TryGet(out bitmapData, CancellationToken.None);
        }
    }
}
