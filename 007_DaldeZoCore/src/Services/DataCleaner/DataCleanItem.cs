using DaldeZo.Common.Extension;
using DaldeZo.Core.Properties;
using System;
using System.ComponentModel;
using System.IO;

namespace DaldeZo.Core.Services.DataCleaner
{
    /// <summary>
    /// The Description text is shown to the user when choosing a cleanup rule.
    /// </summary>
    public enum Method
    {
        [Description("分区可用空间")]
        PartitionSpace,
        [Description("数据保留时间")]
        DateTime,
    }

    /// <summary>
    /// The values match System.IO.SearchOption, so a cast to SearchOption keeps its meaning.
    /// </summary>
    public enum FolderSearchOption
    {
        /// <summary>
        /// Includes only the current directory in a search operation.
        /// </summary>
        [Description("当前文件夹")]
        TopDirectoryOnly = System.IO.SearchOption.TopDirectoryOnly,
        /// <summary>
        /// Includes the current directory and all its subdirectories in a search operation. 
        /// </summary>
        [Description("包含子文件夹")]
        All = System.IO.SearchOption.AllDirectories
    }

    /// <summary>
    /// Unit for a retention time; values run from 0 (minutes) to 2 (days).
    /// </summary>
    public enum TimeUnit
    {
        [Description("分钟")]
        Minutes,
        [Description("小时")]
        Hours,
        [Description("天")]
        Days,
    }
}
