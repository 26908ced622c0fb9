namespace Brirotro.TelneVia.Models.TrasnferManager.dataobjects
{
    /// <summary>
    /// State of an upload.
    /// </summary>
    public enum UploadErrorState
    {
        OK,
        NotSent,
        Resumed,
        PendingUserInput,
        AllFilesRemoved,
        BadState,
        Canceled
    }
}
