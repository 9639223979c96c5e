using System;

namespace SysaLix.Briterio.Utility
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Appends a directory to the current process's PATH with ';' separators. Nothing changes
        /// if the text already occurs anywhere in PATH, since the check is a plain substring match.
        /// </summary>
        public static void AddPath(string path)
        {

            string existPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            if (existPath.Contains(path)) return;
            // For example, "A;B" becomes "A;B;C;" while "A;" becomes "A;C;", so no empty segment
            // is added.
            if (existPath.Length == 0 || existPath[existPath.Length - 1] == ';')
            {
                Environment.SetEnvironmentVariable("PATH", existPath + path + ";");
            }
            else
                Environment.SetEnvironmentVariable("PATH", existPath + ";" + path + ";");
        }
    }
}
