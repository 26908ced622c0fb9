using System;
using Microsoft.Win32;

namespace SharedResources
{
    public static class OSVersionInfo
    {
        private const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Major.Minor.Build.Revision of the running system.
        /// </summary>
        public static string VersionString => Environment.OSVersion.Version.ToString();

        /// <summary>
        /// Product name of the system, e.g. "Windows 10 Pro".
        /// </summary>
        public static string Name => ReadCurrentVersion("ProductName", Environment.OSVersion.VersionString);

        /// <summary>
        /// Edition of the system, e.g. "Professional".
        /// </summary>
        public static string Edition => ReadCurrentVersion("EditionID", "Unknown");

        private static string ReadCurrentVersion(string valueName, string fallback)
        {
            try
            {
                return Registry.GetValue(CurrentVersionKey, valueName, fallback)?.ToString() ?? fallback;
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}
