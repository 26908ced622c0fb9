namespace Brirotro.TelneVia.Services {
    using System.Linq;
    using Models.TrasnferManager;
    using Models.TrasnferManager.dataobjects;
    using Utils;

    /// <summary>TransferManagerService service class
    /// The service is the interface to the Transfer Manager functionality
    /// Important: Bussiness Logic has to be there
    /// </summary>
    public class TransferManagerService {

        public TransferUploadInfoObj GetUploadItemByTrackingId(string trackingId) {
            Args.AsRequiredAndNotEmpty(trackingId, "trackingId");
            // First throws InvalidOperationException when no upload matches. If IDs are
            // duplicated, the earliest entry in the list wins.
            return DynamicDataModelTransferManagerList.Instance.ListOfUploads.First(upload => upload.TrackingId == trackingId);
        }

    }
}
