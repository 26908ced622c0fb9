using System;
using System.Globalization;
using Microsoft.Win32;

namespace Brirotro.TelneVia.Custom.Helpers
{
    /// <summary>Convenience wrappers around Registry.*RegistryKey methods</summary>
    internal class RegistryHelper
    {
        public static bool GetRegistryValue<T>(RegistryHive hive, string key, string value,
            RegistryValueKind kind, out T data)
        {
            data = default;

            using (RegistryKey localMachine = RegistryKey.OpenRemoteBaseKey(hive, string.Empty))
            {
                if (localMachine == null) return false;

                using (RegistryKey machineKey = localMachine.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (machineKey == null) return false;

                    if (machineKey.GetValue(value) == null) return false;

                    RegistryValueKind registryValueKind = machineKey.GetValueKind(value);
                    if (registryValueKind != kind) return false;

                    object rawValue = machineKey.GetValue(value);
                    if (rawValue == null) return false;

                    data = (T) Convert.ChangeType(rawValue, typeof(T), CultureInfo.InvariantCulture);
                }
            }

            return true;
        }
    }
}
