namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// The tab of the transfer manager that is shown.
    /// </summary>
    public enum ShownTransferManagerType
    {
        Download,
        Upload
    }
}
