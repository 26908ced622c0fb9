/*
 * Builds the file system locations the application uses: per-user roaming and local app data
 * folders, the machine-wide common app data folder, and files and subfolders beneath them. Each
 * path joins a Windows special folder with fixed Brirotro and TelneVia segments or fixed temp
 * folder names. Most folder paths end with a separator, so file names can be appended directly.
 * The two config file paths join the common folder with the fixed XML names from the name getters.
 * Nothing here creates or checks folders on disk.
 */
using System;
using System.IO;
using System.Reflection;
using NLog;

namespace Brirotro.TelneVia.controllers
{
    /// <summary>
    /// Provides common application paths
    /// </summary>
    public static class ApplicationPathController
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Dissolves environment paths inside a given string input.
        /// </summary>
        /// <param name="path">String to be processed.</param>
        /// <returns>Input path string with dissolved environment variables.</returns>
        public static string DissolveEnvironmentPath(string path)
        {
            Logger.Debug("Dissolving environment path...");
            // Null and empty input both give an empty string, never null; other text has its
            // %NAME% variables replaced, e.g. "%userprofile%\Documents" becomes the current
            // profile path followed by \Documents, while unknown variables stay as written.
            if (!string.IsNullOrEmpty(path))
            {
                return Environment.ExpandEnvironmentVariables(path);
            }
            Logger.Warn("The given path was null or empty. Returning empty string.");
            return "";
        }

        public static string GetApplicationLocation()
        {
            // Uses the directory this assembly was loaded from, not that of the host executable,
            // and has no trailing separator.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        // Your AppData folder
        public static string GetAppDataFolder()
        {
            Logger.Debug("Getting AppData folder...");
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                folderPath = Path.Combine(folderPath, "Brirotro");
                // The verbatim segment ends in a backslash, giving e.g.
                // ...\Roaming\Brirotro\TelneVia\; the catch path returns null, so callers must
                // allow for null.
                folderPath = Path.Combine(folderPath, @"TelneVia\");
                Logger.Trace("Result: " + folderPath);
                return folderPath;
            }
            catch (IOException ioe)
            {
                Logger.Error(ioe, "Failed to get app data folder!");
                return null;
            }
        }

        // Your AppData folder for languages
        public static string GetLanguagesAppDataFolder()
        {
            Logger.Debug("Getting AppData folder...");
            try
            {
                // Builds exactly the same path as GetAppDataFolder.
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                folderPath = Path.Combine(folderPath, "Brirotro");
                folderPath = Path.Combine(folderPath, @"TelneVia\");
                Logger.Trace("Result: " + folderPath);
                return folderPath;
            }
            catch (IOException ioe)
            {
                Logger.Error(ioe, "Failed to get app data folder!");
                return null;
            }
        }
        
        public static string GetADXExpressDocumentPath()
        {
            // Expands the user profile variable and appends a fixed subfolder under Documents,
            // ending in a separator.
            return Path.Combine(DissolveEnvironmentPath("%userprofile%"), @"Documents\Add-in Express\");
        }

        public static string GetCommonAppDataFolderPath()
        {
            Logger.Trace("Trying to get common app data folder path...");
            //Get path to the CommonApplicationData folder
            string localApplicationFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            //Set the path to the CS4O folder
            string cs4oFolderPath = Path.Combine(localApplicationFolderPath, "Brirotro", "TelneVia");
            //End folder path with backlash
            cs4oFolderPath += Path.DirectorySeparatorChar;
            // The appended separator gives e.g. C:\ProgramData\Brirotro\TelneVia\, so the config
            // path methods below can combine a file name onto it.
            return cs4oFolderPath;
        }

        public static string GetCommonAppDataFolderWithUserConfigPath()
        {
            Logger.Trace("Trying to get common application data folder with user Config...");
            string cs4oFolderPath = GetCommonAppDataFolderPath();
            // Because the folder already ends in a separator, Path.Combine adds none and yields
            // ...\TelneVia\CS4OutlookUserConfig.xml.
            return Path.Combine(cs4oFolderPath, GetCS4OUserConfigXmlFileName());
        }

        public static string GetCommonAppDataFolderWithDefaultUserConfigPath()
        {
            Logger.Trace("Trying to get common application data folder with default user Config...");
            string cs4oFolderPath = GetCommonAppDataFolderPath();
            return Path.Combine(cs4oFolderPath, GetCS4OUserDefaultConfigXmlFileName());
        }

        public static string GetAppDataLocalTempPath()
        {
            // Concatenation with hard-coded backslashes makes this Windows-specific; the result
            // ends with a separator.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Temp\\CS4O-Temp\\";
        }

        public static string GetCS4OUserConfigXmlFileName()
        {
            return "CS4OutlookUserConfig.xml";
        }

        public static string GetCS4OUserDefaultConfigXmlFileName()
        {
            return "CS4OutlookDefaultUserConfig.xml";
        }

        public static string GetAppDataLocalTempPathForEmbeddedAttachments()
        {
            // Lies one level below the folder returned by GetAppDataLocalTempPath.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Temp\CS4O-Temp\TmpEmbeddedGfx\";
        }

        /// <summary>
        /// Places the support archive folder inside the local temp folder, e.g.
        /// ...\Temp\CS4O-Temp\SupportZip\.
        /// </summary>
        public static string GetSupportZipDataPath()
        {
            //use the CS4O-Temp path for temporary file saving
            return Path.Combine(GetAppDataLocalTempPath(), "SupportZip\\");
        }
    }
}
