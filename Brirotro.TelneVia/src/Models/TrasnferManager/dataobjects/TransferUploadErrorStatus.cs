using System.Collections.Generic;

namespace Brirotro.TelneVia.Models.TrasnferManager.dataobjects
{
    /// <summary>
    /// Error state of an upload and the files the server removed from it.
    /// </summary>
    public class TransferUploadErrorStatus
    {
        public UploadErrorState State { get; set; }

        public List<TransferUploadErroredFile> ErroredFiles { get; set; } = new List<TransferUploadErroredFile>();

        public bool AllFilesRemoved
        {
            get { return State == UploadErrorState.AllFilesRemoved; }
        }

        public void AddRemovedFile(string fileName, RemovalReason reason, string output)
        {
            ErroredFiles.Add(new TransferUploadErroredFile { FileName = fileName, Reason = reason, Output = output });
        }
    }

    /// <summary>
    /// A file the server removed from an upload, with the reason and the output of the pre-processor.
    /// </summary>
    public class TransferUploadErroredFile
    {
        public string FileName { get; set; }
        public RemovalReason Reason { get; set; }
        public string Output { get; set; }
    }
}
