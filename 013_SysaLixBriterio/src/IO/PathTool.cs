/*
 * Removes every character that is invalid in a file name or a path, using one regex character
 * class built once.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace SysaLix.Briterio.IO
{
    public static class PathTool
    {
        public static string RemoveInvalidateChar(string location)
        {
            return RegexExp.Replace(location, "");
        }

        static private readonly Regex RegexExp = new Regex($"[{Regex.Escape(new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars()))}]");
    }
}
