namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// Object that holds the user's choices for downloads: one per kind of download, and the target folder.
    /// </summary>
    public class DownloadSettings
    {
        public EmlDownloadSettings EmlDownloadSettings { get; set; } = new EmlDownloadSettings();
        public FileDownloadSettings FileDownloadSettings { get; set; } = new FileDownloadSettings();
        public EmlAndFileDownloadSettings EmlAndFileDownloadSettings { get; set; } = new EmlAndFileDownloadSettings();

        public bool SkipImportOptions { get; set; }

        public string FolderLocation { get; set; }
    }
}
