/*
 * Board detection modes passed to IMaterialLibSelected.Detect; Default is zero and so the default.
 */
using System.ComponentModel;

namespace DaldeZo.Core.Services
{
    public enum DetectMethod
    {
        [Description("默认方式")]
        Default,
        [Description("整板图像匹配")]
        FullMatch,
        [Description("整板图像匹配+OCR")]
        FullMatchWithOcr,
    }
}
