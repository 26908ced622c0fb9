using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Ionic.Zip;
using NLog;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;

namespace Brirotro.TelneVia.Controllers.Main
{
    /// <summary>
    /// File work of the add-in: user settings and transfer history in the AppData folder, temp folders, zip content
    /// and the HTML elements shipped beside the add-in.
    /// </summary>
    internal static class ControllerSystemIOStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        private static readonly object s_transferHistoryLock = new object();

        private const string TRANSFER_HISTORY_FILE_NAME = "CS4OutlookTransferHistory.xml";
        private const string HTML_ELEMENTS_FOLDER_NAME = "HtmlElements";

        private static string UserConfigPath
        {
            get { return Path.Combine(ApplicationPathController.GetAppDataFolder(), ApplicationPathController.GetCS4OUserConfigXmlFileName()); }
        }

        private static string TransferHistoryPath
        {
            get { return Path.Combine(ApplicationPathController.GetAppDataFolder(), TRANSFER_HISTORY_FILE_NAME); }
        }

        public static void SaveSettings()
        {
            log.Info("Saving user settings to {0}...", UserConfigPath);
            WriteXml(UserConfigPath, PersistentDataModelUserSettings.Instance);
        }

        /// <summary>
        /// Reads the user config file into the one PersistentDataModelUserSettings instance.
        /// </summary>
        public static void LoadSettings()
        {
            log.Info("Loading user settings from {0}...", UserConfigPath);
            ReadXml<PersistentDataModelUserSettings>(UserConfigPath)?.CopyProperties(PersistentDataModelUserSettings.Instance);
        }

        public static void SaveTransferHistory()
        {
            log.Debug("Saving transfer history to {0}...", TransferHistoryPath);
            lock (s_transferHistoryLock)
            {
                WriteXml(TransferHistoryPath, DynamicDataModelTransferManagerList.Instance);
            }
        }

        /// <summary>
        /// Adds the saved uploads and downloads to the lists of the transfer manager.
        /// </summary>
        public static void LoadTransferHistory()
        {
            log.Info("Loading transfer history from {0}...", TransferHistoryPath);
            DynamicDataModelTransferManagerList history;
            lock (s_transferHistoryLock)
            {
                history = ReadXml<DynamicDataModelTransferManagerList>(TransferHistoryPath);
            }
            if (history == null)
                return;

            foreach (var upload in history.ListOfUploads)
                DynamicDataModelTransferManagerList.Instance.ListOfUploads.Add(upload);
            foreach (var download in history.ListOfDownloads)
                DynamicDataModelTransferManagerList.Instance.ListOfDownloads.Add(download);
        }

        private static void WriteXml(string filePath, object model)
        {
            try
            {
                Directory.CreateDirectory(ApplicationPathController.GetAppDataFolder());
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(model.GetType()).Serialize(fileStream, model);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to write {0}!", filePath);
            }
        }

        /// <summary>
        /// The model saved in the file; null when there is none yet or it cannot be read.
        /// </summary>
        private static T ReadXml<T>(string filePath) where T : class
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    log.Info("{0} does not exist yet.", filePath);
                    return null;
                }

                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(fileStream);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to read {0}!", filePath);
                return null;
            }
        }

        /// <summary>
        /// Marks the downloads whose transfer has expired. The uploads (null at all callers) are kept as they are.
        /// </summary>
        public static void ValidateTransferHistory(ObservableCollection<TransferUploadInfoObj> uploads, ObservableCollection<TransferDownloadInfoObj> downloads)
        {
            log.Debug("Validating transfer history...");

            foreach (var download in downloads)
            {
                if (download.AvailableToDate > DateTime.MinValue && download.AvailableToDate < DateTime.Now)
                    download.DownloadExpired = true;
            }
        }

        public static Task DeleteFolderAsync(string folderPath)
        {
            return Task.Run(() => DeleteFolder(folderPath));
        }

        /// <summary>
        /// Deletes the temp folder of a mail (attachments saved for sending).
        /// </summary>
        public static void DeleteTempFolder(string entryId)
        {
            DeleteFolder(ApplicationPathController.GetAppDataLocalTempPath() + entryId);
        }

        private static void DeleteFolder(string folderPath)
        {
            log.Debug("Deleting folder {0}...", folderPath);
            try
            {
                if (Directory.Exists(folderPath))
                    Directory.Delete(folderPath, true);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to delete folder {0}!", folderPath);
            }
        }

        /// <summary>
        /// Names of the files in a zip file.
        /// </summary>
        public static List<string> GetZipContent(string zipFilePath)
        {
            using (var zipFile = ZipFile.Read(zipFilePath))
            {
                return zipFile.Entries.Where(entry => !entry.IsDirectory).Select(entry => entry.FileName).ToList();
            }
        }

        /// <summary>
        /// Loads an HTML element from the HtmlElements folder beside the add-in.
        /// </summary>
        public static string LoadHtmlElementFromFile(string fileName)
        {
            string filePath = Path.Combine(ApplicationPathController.GetApplicationLocation(), HTML_ELEMENTS_FOLDER_NAME, fileName);
            log.Debug("Loading HTML element {0}...", filePath);
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to load HTML element {0}!", filePath);
                return "";
            }
        }
    }
}
