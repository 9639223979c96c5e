/*
 * Starts the reviewer UI. It turns on crash dumps, adds the native DLL folders that match the
 * process bitness to the search path, and then allows only one running copy per executable
 * location before it shows the main form.
 */
using SysaLix.Briterio.Diagnostics;
using SysaLix.Briterio.IO;
using SysaLix.Briterio.Utility;
using SysaLix.Briterio.WindowsForms;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DaldeZo.Reviewer
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            DumpHelper.EnableWindowsCrashDump(Environment.CurrentDirectory);
            // For a 64-bit process started in C:\App, this adds C:\App\dll\x64, and the next line
            // adds C:\App\x64.
            EnvironmentHelper.AddPath(Path.Combine(Environment.CurrentDirectory, "dll", Environment.Is64BitProcess ? "x64" : "x86") ?? "");
            EnvironmentHelper.AddPath(Path.Combine(Environment.CurrentDirectory, Environment.Is64BitProcess ? "x64" : "x86") ?? "");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The mutex name comes from the assembly path with invalid characters removed. A
            // second launch of the same file sees createNew as false and exits after the alert.
            using (new Mutex(true, "Global\\" + PathTool.RemoveInvalidateChar(Assembly.GetCallingAssembly().Location), out var createNew))
            {
                if (!createNew)
                {
                    DialogHelper.Alert("程序已经运行实例", "注意");
                    return;
                }
                Thread.Sleep(1000);
                Application.Run(new FormMain());
            }
        }
    }
}
