/*
 * Provides an extension method on long that turns a byte count into text with a 1024-based unit,
 * B, KB, MB, GB or TB.
 */
namespace SysaLix.Imaging.Diagnostics
{
    public static class Humanizer
    {
        // 1024
        public const long OneKB = 1024L;
        // 1048576
        public const long OneMB = 1024 * 1024;
        // 1073741824
        public const long OneGB = 1024 * 1024 * 1024;
        // 1099511627776
        public const long OneTB = (long) 1024 * 1024 * 1024 * 1024;

        /// <summary>
        /// For example, 2048 gives "2.00KB" and 3221225472 gives "3.00GB". The TB branch has no f2
        /// specifier. Negative values stay in the B branch.
        /// </summary>
        public static string BytesToReadable(this long bytes)
        {
            string str;
            if (bytes < OneGB)
            {
                if (bytes < OneKB)
                {
                    str = $"{bytes}B";
                }
                else if (bytes < OneMB)
                {
                    str = $"{bytes / 1024f:f2}KB";
                }
                else
                {
                    str = $"{bytes / 1048576f:f2}MB";
                }
            }
            else if (bytes < OneTB)
            {
                str = $"{bytes / 1073741824f:f2}GB";
            }
            else
            {
                str = $"{bytes / 1099511627776f}TB";
            }
            return str;
        }
    }
}
