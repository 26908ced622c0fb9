namespace Brirotro.TelneVia.Models.TrasnferManager.dataobjects
{
    /// <summary>
    /// An entry of the transfer manager: an upload or a download.
    /// </summary>
    public interface ITransferInfoObject
    {
    }
}
