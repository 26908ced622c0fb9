using System;
using System.Globalization;
using Microsoft.Win32;

namespace Brirotro.TelneVia.Custom.Helpers
{
	/// <summary>
	/// This <see cref="IRegistryService"/> implementation will
	/// make use of the local Registry in order to query for
	/// a given value by the passed information.
	/// </summary>
	internal class RegistryService : IRegistryService
	{
		public bool GetRegistryValue<T>(RegistryHive hive, string key, string value, RegistryValueKind kind, out T data)
		{
			data = default(T);

			using (RegistryKey regHive = RegistryKey.OpenRemoteBaseKey(hive, string.Empty))
			{
				if (regHive == null)
				{
					// Failed to open.
					return false;
				}

				using (RegistryKey regKey = regHive.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
				{
					if (regKey == null)
					{
						// Failed to open.
						return false;
					}

					if (regKey.GetValue(value, null) == null)
					{
						// No such value.
						return false;
					}

					if (regKey.GetValueKind(value) != kind)
					{
						// Wrong value kind!
						return false;
					}

					var rawValue = regKey.GetValue(value, null);

					if (rawValue == null)
					{
						// Empty.
						return false;
					}

					data = (T)Convert.ChangeType(rawValue, typeof(T), CultureInfo.InvariantCulture);
				}
			}

			return true;
		}
	}
}
