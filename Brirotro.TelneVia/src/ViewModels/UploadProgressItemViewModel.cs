using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;

namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// View model of an upload in the upload manager.
    /// </summary>
    public class UploadProgressItemViewModel
    {
        public UploadProgressItemViewModel(TransferUploadInfoObj transferUploadInfoObj)
        {
            TransferUploadInfoObj = transferUploadInfoObj;
        }

        public TransferUploadInfoObj TransferUploadInfoObj { get; }
    }
}
