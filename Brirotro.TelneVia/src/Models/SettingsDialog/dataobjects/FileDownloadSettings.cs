namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// Object that holds the selected user settings during a file download.
    /// </summary>
    public class FileDownloadSettings
    {
        /// <summary>
        /// Each option is a separate flag, and a new instance has all of them set to false.
        /// </summary>
        public bool ImportDataAfterDownload { get; set; }
        public bool SaveDataAfterDownload { get; set; }

        public bool DeleteNotificationMailAfterDownload { get; set; }

        public bool SkipFolderSelection { get; set; }
    }
}
