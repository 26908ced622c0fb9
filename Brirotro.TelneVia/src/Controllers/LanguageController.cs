using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using Brirotro.TelneVia.controllers;
using SharedResources;

namespace Brirotro.TelneVia.Controllers
{
    public static class LanguageController
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly string DEFAULT_UI_LANGUAGE = "en-GB";

        /// <summary>
        /// Get the supported UI language from Outlooks's main UI language.
        ///
        /// </summary>
        /// <returns></returns>
        public static string GetSupportedUILanguage()
        {
            _logger.Info("Trying to get UI language from Outlook - fallback operating system language...");

            string mainLanguage;

            try
            {
                Microsoft.Office.Interop.Outlook.Application app = AddinModule.CurrentInstance.HostApplication as Microsoft.Office.Interop.Outlook.Application;
                int mainUILanguageID = app.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI); // See Outlook constants
                mainLanguage = GetLanguageFromMsoLanguageID(mainUILanguageID);
            }
            catch (Exception e)
            {
                mainLanguage = CultureInfo.InstalledUICulture.Name;
                _logger.Warn(e, $"Failed to determine Outlook UI language; falling back to Windows UI language '{mainLanguage}'.");
            }

            if (IsSupportedUILanguage(mainLanguage))
            {
                return mainLanguage;
            }
            else
            {
                _logger.Warn("'" + mainLanguage + "' is not a supported UI language; falling back to '" + DEFAULT_UI_LANGUAGE + "'");
                mainLanguage = DEFAULT_UI_LANGUAGE;
                return mainLanguage;
            }
        }

        /// <summary>
        /// Reads the MsoLanguageId from a local text file and return Cryptshares ISO language code.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        private static string GetLanguageFromMsoLanguageID(int id)
        {
            _logger.Info($"Getting culture info from MSO language ID ({id})...");

            object result = LoadLanguageIDs()[id];
            if (result != null)
            {
                return result.ToString();
            }

            switch (id)
            {
                // https://docs.microsoft.com/en-us/previous-versions/office/office-12/dd923932(v=office.12)
                case 1031: // DE-DE-German (Germany, CA)
                case 2055: // DE-CH-German (Switzerland)
                case 3079: // DE-AT-German (Austria)
                case 4103: // DE-LU-German (Luxembourg) 
                case 5127: // DE-LI-German (Liechtenstein)
                    return "de-DE";
                case 1033: // EN-US-English (United States)
                case 2057: // EN-GB - English (United Kingdom)
                case 3081: // EN-AU-English (Australian)
                case 4105: // EN-CA-English (Canada)
                case 5129: // EN-NZL-English (New Zealand)
                case 6153: // EN-IE-English (Ireland)
                case 7177: // EN-ZA-English (South Africa)
                case 8201: // EN-JM-English (Jamaica)                    
                case 9225: // EN-029-English (New Caribbean)                    
                case 10249: // EN-BZ-English (Belize)                    
                case 11273: // EN-TT-English (Trinidad)                    
                case 12297: // EN-ZW-English (Zimbabwe)                    
                case 13321: // EN-PH-English (Phillippines)                    
                case 14345: // EN-ID-English (Indonesia)
                    return "en-GB";
                case 1034: // ES-ES-Spanish (Spain, Traditional Sort)
                case 2058: // ES-MX-Spanish (Mexico)
                case 3082: // ES-ES-Spanish (Spain, Modern Sort)
                case 4106: // ES-GT-Spanish (Guatemala)
                case 5130: // ES-CR-Spanish (Costa Rica)
                case 6154: // ES-PA-Spanish (Panama)
                case 7178: // ES-DO-Spanish (Dominican Republic)
                case 8202: // ES-VE-Spanish (Venezuela)
                case 9226: // ES-CO-Spanish (Colombia)
                case 10250: // ES-PE-Spanish (Peru)
                case 11274: // ES-AR-Spanish (Argentina)
                case 12298: // ES-EC-Spanish (Ecuador)
                case 13322: // ES-CL-Spanish (Chile)
                case 14346: // ES-UY-Spanish (Uruguay)
                case 15370: // ES-PY-Spanish (Paraguay)
                case 16394: // ES-XL-Spanish (Latin America)
                case 17418: // ES-SV-Spanish (El Salvador)
                case 18442: // ES-HN-Spanish (Honduras)
                case 19466: // ES-NI-Spanish (Nicaragua)
                case 20490: // ES-PR-Spanish (Puerto Rico)
                    return "es-ES";
                case 1036: // FR-FR-French (France)
                case 2060: // FR-BE-French (Belgium)
                case 3084: // FR-CA-French (Canada)
                case 4108: // FR-CH-French (Switzerland)
                case 5132: // FR-LU-French (Luxembourg)
                case 6156: // FR-MC-French (Monaco)
                case 7180: // FR-029-French (West Indies)
                case 8204: // FR-RE-French (Reunion)
                case 9228: // FR-CD-French (Congo, DRC)
                case 10252: // FR-SN-French (Senegal)
                case 11276: // FR-CM-French (Cameroon)
                case 12300: // FR-CI-French (Cote d'Ivoire)
                case 13324: // FR-ML-French (Mali)
                case 14348: // FR-MA-French (Morocco)
                case 15372: // FR-HT-French (Haiti)
                    return "fr-FR";
                case 1040: // IT-IT-Italian (Italy)
                case 2064: // IT-CH-Italian (Switzerland)
                    return "it-IT";
                case 1043: // NL-NL-Dutch (Netherlands)
                case 2067: // NL-BE-Dutch (Belgium)
                    return "nl-NL";
                case 1046: // PT-BR-Portuguese (Brazil)
                case 2070: // PT-PT-Portuguese (Portugal)
                    return "pt-BR";
                case 1053: // SV-SE-Swedish (Sweden)
                case 2077: // SV-FI
                    return "sv-SE";
                case 1058: // UK-UA-Ukrainian (Ukraine)
                    return "uk-UA";
                case 1035: // FI-FI-Finnish (Finland)
                   return "fi-FI";
                // ==================== End of ID mapping ====================
                default:
                    throw new CultureNotFoundException($"Could not match MSO language ID '{id}' to any ISO code.");
            }
        }

        /// <summary>
        /// checks if the given language is supported by the add-in
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static bool IsSupportedUILanguage(string language)
        {
            _logger.Info("Determining if language '" + language + "' is supported by the add-in...");
            try
            {
                return GetUILanguageFiles().ContainsKey(CultureInfo.GetCultureInfo(language));
            }
            catch (CultureNotFoundException)
            {
                _logger.Warn($"Invalid culture '{language}', assuming unsupported...");
                return false;
            }
        }

        /// <summary>
        /// gets all supported languages based on the language files found in the 'cSAPPath'
        /// </summary>
        /// <returns></returns>
        public static Dictionary<CultureInfo, string> GetUILanguageFiles()
        {
            _logger.Info("Getting UI language files...");
            //Get app data path and check if the folder exists and is not empty. You have to copy the language resourves over seperatly because the copy command ignores the empty folder.
            string cSAPPath = $"{Path.Combine(ApplicationPathController.GetAppDataFolder(), "languages")}";
            if (!Directory.Exists(cSAPPath) || !Directory.EnumerateFileSystemEntries(cSAPPath).Any())
            {
                CopyLanguageResourcesToAppData(cSAPPath);
            }

            Dictionary<CultureInfo, string> languageFiles = new Dictionary<CultureInfo, string>();
            FileInfo[] LanguageFilesDirectory = new DirectoryInfo($"{Path.Combine(ApplicationPathController.GetAppDataFolder(), "languages")}")
                .GetFiles("*.xml");

            foreach (FileInfo fileInfo in LanguageFilesDirectory)
            {
                CultureInfo cultureInfo = CultureInfo.GetCultureInfo(fileInfo.Name.Replace(".xml", ""));
                string filePath = Path.Combine(ApplicationPathController.GetAppDataFolder(), "languages", fileInfo.Name);

                languageFiles.Add(cultureInfo, filePath);
            }

            return languageFiles;
        }

        /// <summary>
        /// Copies the language resources to app data.
        /// </summary>
        /// <param name="targetPath">The target path.</param>
        private static void CopyLanguageResourcesToAppData(string targetPath)
        {
            try
            {
                _logger.Debug("Copying language resources to app-data folder...");

                //create directory
                if (!Directory.Exists(targetPath))
                {
                    Directory.CreateDirectory(targetPath);
                }

                foreach (FileInfo fileInfo in new DirectoryInfo($"{Path.Combine(ApplicationPathController.GetApplicationLocation(), "languages/")}").GetFiles("*.xml"))
                {
                    File.Copy($"{Path.Combine(ApplicationPathController.GetApplicationLocation(), "languages/")}{fileInfo?.Name}", $"{Path.Combine(ApplicationPathController.GetAppDataFolder(), "languages/")}{fileInfo?.Name}");
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e, "An error occurred while copying the language resources to the app-data folder.");
            }
        }

        /// <summary>
        /// checks which language is matching with which language ID which is defined for mso.
        /// The languages are stored in app.base folder
        /// 
        /// more at: https://msdn.microsoft.com/en-us/library/office/ff519747.aspx
        /// </summary>
        /// <returns></returns>
        private static Hashtable LoadLanguageIDs()
        {
            _logger.Trace("Start to load language ids ...");

            Hashtable myIDList = new Hashtable();

            try
            {
                string fileLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "configurationfiles\\LanguageIDs.txt");

                if (File.Exists(fileLocation))
                {
                    string[] lines = File.ReadAllText(fileLocation).Split(';');
                    _logger.Trace("-----------------------");
                    foreach (string tLine in lines)
                    {
                        if (!string.IsNullOrEmpty(tLine))
                        {
                            string[] keyValue = tLine.Trim().Split(':');
                            myIDList.Add(int.Parse(keyValue[0]), keyValue[1].ToString());
                            _logger.Trace("ID: {0}:{1}", keyValue[0].ToString(), keyValue[1].ToString());
                        }
                    }
                    _logger.Trace("-----------------------");
                }
                else
                {
                    _logger.Error(fileLocation + " can not be found on your system.", "WARNING");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex,"Failed to load language ids!");
            }

            return myIDList;
        }
    }
}
