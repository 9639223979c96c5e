/*
 * Writes Windows Error Reporting LocalDumps settings for the running executable under
 * HKEY_LOCAL_MACHINE, so that a crash of this process leaves dump files in the given folder. The
 * dump count, dump type and custom flags are stored as DWORDs. Any exception, for example from
 * registry access, is returned as a fault result with code -99 rather than thrown.
 */
using SysaLix.Briterio.Win32;
using SysaLix.Common;
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace SysaLix.Briterio.Diagnostics
{
    public static class DumpHelper
    {
        public static ActionResultValue EnableWindowsCrashDump(string path, int maxCount = 10, DumpType dumpType = DumpType.Mini, CustomDumpFlags customDumpFlags = CustomDumpFlags.MiniDumpNormal)
        {
            try
            {
                // ProcessName has no extension, so ".exe" is appended to match the executable-name
                // subkeys that LocalDumps uses, e.g. "myapp" becomes "myapp.exe".
                var exePath = Process.GetCurrentProcess().ProcessName + ".exe";
                using (var key = RegistryHelper.OpenOrCreate(Registry.LocalMachine, $"SOFTWARE\\Microsoft\\Windows\\Windows Error Reporting\\LocalDumps\\{exePath}"))
                {
                    key.SetValue("DumpCount", maxCount, RegistryValueKind.DWord);
                    key.SetValue("DumpType", (int)dumpType, RegistryValueKind.DWord);
                    // ExpandString lets the folder contain environment variables such as
                    // %LOCALAPPDATA%.
                    key.SetValue("DumpFolder", path, RegistryValueKind.ExpandString);
                    key.SetValue("CustomDumpFlags", (int)customDumpFlags, RegistryValueKind.DWord);
                    return ActionResultValue.OK;
                }
            }
            catch (Exception ex)
            {
                return ActionResultValue.CreateFault(-99, ex.Message, ex);
            }
        }
    }
}
