namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// Object that holds the selected user settings during a .eml download
    /// </summary>
    public class EmlDownloadSettings
    {
        /// <summary>
        /// Every flag starts as false until the dialog or a caller sets it.
        /// </summary>
        public bool ImportEmlAfterDownload { get; set; }

        public bool SaveEmlAfterDownload { get; set; }

        public bool DeleteNotificationMailAfterDownload { get; set; }

        public bool SkipFolderSelection { get; set; }
    }
}
