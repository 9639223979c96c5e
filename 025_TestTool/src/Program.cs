/*
 * Starts the tool. It turns on Windows crash dumps written to the working directory and puts the
 * native library folders that match the process bitness on the search path. It then starts App
 * Center analytics and crash reporting, routes unhandled UI-thread exceptions to an error dialog
 * and a crash report, and runs the main form.
 */
using SysaLix.Briterio.Diagnostics;
using SysaLix.Briterio.Utility;
using SysaLix.Briterio.WindowsForms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.IO;
using System.Windows.Forms;

namespace TestTool
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            DumpHelper.EnableWindowsCrashDump(Environment.CurrentDirectory);

            // Both a dll subfolder and a top-level folder are added, each chosen as x64 or x86 by
            // the process bitness.
            EnvironmentHelper.AddPath($"{Path.Combine(Environment.CurrentDirectory, "dll", Environment.Is64BitProcess ? "x64" : "x86")}");
            EnvironmentHelper.AddPath($"{Path.Combine(Environment.CurrentDirectory, Environment.Is64BitProcess ? "x64" : "x86")}");
            AppCenter.Start("<app-center-secret>",
                   typeof(Analytics), typeof(Crashes));

            // Attached before Application.Run, so an exception on the UI thread shows its message
            // and is reported instead of ending the process.
            Application.ThreadException += (sender, args) =>
            {
                var err = args.Exception.Message;
                DialogHelper.Error(err, "错误");
                Crashes.TrackError(args.Exception);


            };
            Crashes.FailedToSendErrorReport += (sender, e) =>
            {
            };
            Crashes.SendingErrorReport += (sender, e) =>
            {
            };
            Analytics.TrackEvent("Application.Run");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain());
        }
    }
}
