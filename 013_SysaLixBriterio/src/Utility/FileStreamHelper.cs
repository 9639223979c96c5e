/*
 * Opens or creates a file for writing with the position moved to its end, so writes append while
 * seeking stays possible.
 */
using System.IO;

namespace SysaLix.Briterio.Utility
{
    public static class FileStreamHelper
    {
        public static FileStream AppendOpenWrite(string filePath, FileShare fileShare = FileShare.Read)
        {
            FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, fileShare);
            fs.Seek(0, SeekOrigin.End);
            return fs;
        }

        public static void SeekToEnd(this FileStream fs) => fs.Seek(0, SeekOrigin.End);
    }
}
