/*
 * Opens a subkey for writing and creates it if it is missing; in both cases the caller must
 * dispose the returned key.
 */
using Microsoft.Win32;

namespace SysaLix.Briterio.Win32
{
    public static class RegistryHelper
    {
        public static RegistryKey OpenOrCreate(this RegistryKey keyItem, string subKey)
            => keyItem.OpenSubKey(subKey, true) ?? keyItem.CreateSubKey(subKey, true);
    }
}
