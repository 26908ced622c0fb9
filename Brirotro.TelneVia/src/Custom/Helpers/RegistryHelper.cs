/*
 * Reads one registry value from the given hive and converts it to a caller-chosen type, returning
 * whether that succeeded.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Brirotro.TelneVia.Custom.Helpers
{
    /// <summary>Convenience wrappers around Registry.*RegistryKey methods</summary>
    internal class RegistryHelper
    {
        /// <summary>
        /// On any missing subkey or value, or a kind mismatch, returns false and leaves data at its
        /// default.
        /// </summary>
        public static bool GetRegistryValue<T>(RegistryHive hive, string key, string value,
            RegistryValueKind kind, out T data)
        {
            data = default;

            using (RegistryKey hiveKey = RegistryKey.OpenRemoteBaseKey(hive, string.Empty))
            {
                if (hiveKey == null) return false;

                using (RegistryKey subKey = hiveKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (subKey == null) return false;

                    if (subKey.GetValue(value) == null) return false;

                    RegistryValueKind registryValueKind = subKey.GetValueKind(value);
                    // The kind must match exactly, so a DWord value requested as String yields
                    // false.
                    if (registryValueKind != kind) return false;

                    object rawValue = subKey.GetValue(value);
                    if (rawValue == null) return false;

                    // Invariant culture keeps string-to-number parsing independent of the machine
                    // locale; an inconvertible value throws.
                    data = (T) Convert.ChangeType(rawValue, typeof(T), CultureInfo.InvariantCulture);
                }
            }

            return true;
        }
    }
}
