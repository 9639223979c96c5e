/*
 * Enumerates PCIe capture boards through the native IKapBoard functions and hands out one cached
 * CaptureBoard per board info. GetInstance checks the concurrent cache first, then enumerates the
 * hardware again and builds a board only when the requested info matches an enumerated entry.
 * Native failures during enumeration are thrown as DeviceException, while lookup failures come
 * back as ActionResult codes.
 */
using System.Collections.Concurrent;
using System.Text;
using SysaLix.Common;
using static SysaLix.IKapBoard.ClassLibrary.IKapBoard;

namespace SysaLix.IKapBoard
{
    // CaptureBoard工厂
    public class Factory
    {
        private const int Success = 1;
        private readonly ConcurrentDictionary<CaptureBoardInfo, CaptureBoard> _instance
            = new ConcurrentDictionary<CaptureBoardInfo, CaptureBoard>();
        private readonly DeviceType _deviceType = DeviceType.PCIE;

        // 枚举采集板
        public CaptureBoardInfo[] EnumerateDevice()
        {
            uint count = 0;
            // The native calls report success as 1, and any other return is thrown with that code.
            int code = IKapGetBoardCount((uint)_deviceType, ref count);
            if (code != Success)
                throw new DeviceException(code);
            CaptureBoardInfo[] vecBoardInfo = new CaptureBoardInfo[count];
            uint size = 0;
            for (uint i = 0; i < vecBoardInfo.Length; i++)
            {
                // The first call passes a null buffer so the native side writes the needed length
                // into size; the second call fills a builder of that capacity.
                code = IKapGetBoardName((uint)_deviceType, i, null, ref size);
                StringBuilder tmp = new StringBuilder((int)size);
                code = IKapGetBoardName((uint)_deviceType, i, tmp, ref size);
                if (code != Success)
                    throw new DeviceException(code);
                vecBoardInfo[i].Index = i;
                vecBoardInfo[i].Name = tmp.ToString();
            }
            return vecBoardInfo;
        }

        // 根据CaptureBoardInfo获取CaptureBoard
        public ActionResult<CaptureBoard> GetInstance(CaptureBoardInfo info)
        {
            // A cache hit returns the existing board without touching the hardware.
            if (_instance.TryGetValue(info, out var value))
                return new ActionResult<CaptureBoard>(value);
            var captureBoardInfos = EnumerateDevice();
            foreach (var item in captureBoardInfos)
            {
                // Only an enumerated entry equal to the requested info leads to a new board.
                if (item != info)
                    continue;
                value = new CaptureBoard(info);
                // TryAdd fails if another caller stored the same info after the cache check, and
                // that case is reported as ConcurrentDictionaryError.
                if (_instance.TryAdd(info, value))
                    return new ActionResult<CaptureBoard>(value);
                else
                    return new ActionResult<CaptureBoard>(ActionCode.ConcurrentDictionaryError, "");
            }
            // Reached when no enumerated board matches, including when the board count is zero.
            return new ActionResult<CaptureBoard>(ActionCode.NotFound, "");
        }
    }
}
