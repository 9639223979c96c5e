/*
 * Discovers connected cameras through the native manager and hands out one KapCamera per
 * CameraInfo. The native library is initialised once per process behind a static flag before any
 * device query. Enumeration then lists each device by index and full name. GetInstance first
 * checks a per-factory cache and only enumerates again when the camera is not cached yet.
 */
using System;
using SysaLix.Common;
using SysaLix.IKapC.ClassLibrary;
using System.Collections.Concurrent;

namespace SysaLix.IKapC
{
    /// <summary>
    /// Fault codes that this library puts into ActionResultValue results when no native status
    /// applies.
    /// </summary>
    public static class ActionCode
    {
        public static readonly int ConcurrentDictionaryError = -99;
        public static readonly int NotFound = -1;
        public static readonly int CameraNotOpen = -2;
        public static readonly int IOError = -3;
    }

    public class Factory
    {
        private readonly ConcurrentDictionary<CameraInfo, KapCamera> _instance = new ConcurrentDictionary<CameraInfo, KapCamera>();

        private static readonly object _initLockObj = new object();
        private static bool _init = false;

        private const uint Success = 0u;

        public CameraInfo[] EnumerateDevice()
        {
            // If initialisation fails, the caller gets an empty list rather than an exception, and
            // the next call tries to initialise again.
            if (!Init())
                return Array.Empty<CameraInfo>();

            var count = 0u;
            // Failures from the count or info queries are thrown as DeviceException with the
            // native status, unlike the fault results used elsewhere.
            var status = IKapCLib.ItkManGetDeviceCount(ref count);
            if (status != Success)
                throw new DeviceException(status);

            var cameraInfos = new CameraInfo[count];
            for (var time = 0u; time < count; time++)
            {
                IKapCLib.ITKDEV_INFO deviceInfo = new();
                status = IKapCLib.ItkManGetDeviceInfo(time, ref deviceInfo);
                if (status != Success)
                    throw new DeviceException(status);

                cameraInfos[time].Index = time;
                cameraInfos[time].Name = deviceInfo.FullName;
            }

            return cameraInfos;
        }

        private bool Init()
        {
            // Double-checked locking: the outer test skips the lock once initialised, and the
            // inner test stops two threads from both calling ItkManInitialize.
            if (!_init)
            {
                lock (_initLockObj)
                {
                    if (!_init)
                    {
                        var status = IKapCLib.ItkManInitialize();
                        if (status == Success)
                        { _init = true; }
                    }
                }
            }

            return _init;
        }

        public ActionResultValue<KapCamera> GetInstance(CameraInfo info)
        {
            if (_instance.TryGetValue(info, out var camera))
                return new ActionResult<KapCamera>(camera);

            var cameraInfos = EnumerateDevice();
            foreach (var cameraInfo in cameraInfos)
            {
                if (cameraInfo != info)
                    continue;

                camera = new KapCamera(info);
                // If another thread added the same info first, TryAdd fails and this call returns
                // the -99 fault instead of that thread's camera.
                return _instance.TryAdd(info, camera)
                    ? ActionResultValue<KapCamera>.CreateSuccess(camera)
                    : ActionResultValue<KapCamera>.CreateFault(ActionCode.ConcurrentDictionaryError);
            }

            return new ActionResultValue<KapCamera>(ActionCode.NotFound);
        }
    }
}
