namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// What of a finished download is shown: the folder of its files or the mail imported from it.
    /// </summary>
    public enum ContentShowType
    {
        Files,
        Import
    }
}
