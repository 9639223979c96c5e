using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SysaLix.Imaging.OpenCvSharp
{
    /// <summary>
    /// Under Mono on Linux every P/Invoke library is opened with RTLD_GLOBAL. libOpenCvSharpExtern
    /// carries its own copies of libjpeg, libpng and libtiff with the same symbol names as the
    /// system ones that libgdiplus (System.Drawing) uses, so whichever is opened first takes over
    /// the other's calls: GDI+ then fails to write JPEG, or OpenCV crashes writing one.
    /// When this assembly loads, libgdiplus is opened first and libOpenCvSharpExtern is opened
    /// with RTLD_DEEPBIND, so that each keeps its own image codecs.
    /// </summary>
    internal static class NativeLibraryLoader
    {
        private const int RTLD_NOW = 0x002;
        private const int RTLD_GLOBAL = 0x100;
        private const int RTLD_DEEPBIND = 0x008;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Load()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix) return;
            try
            {
                dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_GLOBAL);
                var location = new Uri(typeof(NativeLibraryLoader).Assembly.CodeBase).LocalPath;
                var path = Path.Combine(Path.GetDirectoryName(location) ?? "", "libOpenCvSharpExtern.so");
                if (File.Exists(path))
                    dlopen(path, RTLD_NOW | RTLD_DEEPBIND);
            }
            catch (Exception)
            {
                // Without libdl the libraries are opened by Mono as usual.
            }
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
