namespace Brirotro.TelneVia.Models.TrasnferManager.dataobjects
{
    /// <summary>
    /// Why the server removed a file from an upload.
    /// </summary>
    public enum RemovalReason
    {
        Preprocessing,
        Archival
    }
}
