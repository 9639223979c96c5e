using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace SysaLix.Briterio.Win32
{
    /// <summary>
    /// Starts the running program at the user's logon (the Run key of the current user). Windows only:
    /// elsewhere it does nothing and returns false.
    /// </summary>
    public static class AutoRunHelper
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static bool EnableAutoRun()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return false;
            var exe = Process.GetCurrentProcess().MainModule.FileName;
            using (var key = Registry.CurrentUser.OpenOrCreate(RunKey))
                key.SetValue(Path.GetFileNameWithoutExtension(exe), "\"" + exe + "\"");
            return true;
        }
    }
}
