/*
 * Turns on one named privilege in the current process's token through advapi32. It opens the token
 * for adjust and query access, looks up the privilege's LUID, enables it with
 * AdjustTokenPrivileges and closes the token. Any failing step returns false.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SysaLix.Briterio.Win32
{
    /// <summary>
    /// Enables a privilege (such as SeLockMemoryPrivilege) in the process token. Windows only: elsewhere it
    /// does nothing and returns false.
    /// </summary>
    public static class PrivilegeHelper
    {
        private const int TOKEN_ADJUST_PRIVILEGES = 0x20, TOKEN_QUERY = 0x8, SE_PRIVILEGE_ENABLED = 0x2;

        /// <summary>
        /// Pack = 4 puts Luid straight after Count at offset 4, the layout Windows expects for a
        /// privilege list with a single entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TokenPrivileges
        {
            public int Count;
            public long Luid;
            public int Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, int access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokenPrivileges state,
            int length, IntPtr previous, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        public static bool EnablePrivilege(string privilege)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return false;
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out var token))
                return false;
            try
            {
                var state = new TokenPrivileges { Count = 1, Attributes = SE_PRIVILEGE_ENABLED };
                // AdjustTokenPrivileges also succeeds when the token lacks the privilege, setting
                // the last error to ERROR_NOT_ALL_ASSIGNED, so a nonzero last error counts as
                // failure.
                return LookupPrivilegeValue(null, privilege, out state.Luid)
                       && AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero)
                       && Marshal.GetLastWin32Error() == 0;
            }
            finally
            {
                // Runs on every path once the token is open, including a failed lookup.
                CloseHandle(token);
            }
        }
    }
}
