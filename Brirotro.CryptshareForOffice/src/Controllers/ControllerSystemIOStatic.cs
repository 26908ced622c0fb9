using System;
using System.IO;
using System.Reflection;

namespace Brirotro.CryptshareForOffice.Controllers
{
    public static class ControllerSystemIOStatic
    {
        /// <summary>
        /// Temporary folder for the copies of the open documents that are sent with Cryptshare.
        /// </summary>
        public static string GetTempDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", "CS4O-Temp");
            }
        }

        public static string GetAssemblyDirectory
        {
            get
            {
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        public static void AddInStartup()
        {
            Directory.CreateDirectory(GetTempDirectory);
        }
    }
}
