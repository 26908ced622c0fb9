using Microsoft.Win32;

namespace Brirotro.TelneVia.Custom.Helpers
{
    /// <summary>
    /// Reads a value of the given kind from the registry.
    /// </summary>
    internal interface IRegistryService
    {
        bool GetRegistryValue<T>(RegistryHive hive, string key, string value, RegistryValueKind kind, out T data);
    }
}
