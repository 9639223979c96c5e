using SysaLix.Common;
using SysaLix.Imaging;

namespace Utility
{
    /// <summary>
    /// 提供 OCR 功能的介面。
    /// </summary>
    public interface IOcrProvider
    {
        /// <summary>
        /// Returns the recognised text wrapped in an action result.
        /// </summary>
        ActionResultValue<IOcrResult> Detect(IBitmapData image);
    }
}
