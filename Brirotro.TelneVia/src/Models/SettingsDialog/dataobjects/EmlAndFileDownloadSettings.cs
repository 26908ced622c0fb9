namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// Object that holds the selected user settings during a .eml download that also
    /// included a .zip file.
    /// </summary>
    public class EmlAndFileDownloadSettings
    {
        /// <summary>
        /// Each option is an independent flag that starts as false. Nothing here stops conflicting
        /// choices from being set together.
        /// </summary>
        public bool ImportEmlAfterDownload { get; set; }
        public bool ImportDataToEmlAfterDownload { get; set; }
        public bool SaveDataAfterDownload { get; set; }

        public bool DeleteNotificationMailAfterDownload { get; set; }

        public bool SkipFolderSelection { get; set; }
    }
}
