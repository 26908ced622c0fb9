// Stand-in for the Cryptshare .NET client (Cryptshare.API), written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cryptshare.API
{
    public enum PasswordMode
    {
        None,
        Manual,
        Generated,
    }

    /// <summary>One transfer to upload with <see cref="Client.BeginTransfer"/>.</summary>
    public class Transfer
    {
        public IList<Recipient> Recipients { get; set; } = new List<Recipient>();
        public string SenderName { get; set; }
        public string SenderPhone { get; set; }
        public bool InformAboutDownload { get; set; }
        /// <summary>Full paths of the files to upload.</summary>
        public ICollection<string> Files { get; set; } = new List<string>();
        public CultureInfo RecipientLanguage { get; set; }
        public bool SendEmails { get; set; }
        public bool ShowFilenames { get; set; }
        public string ClassificationId { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public string ConfidentialSubject { get; set; }
        public string ConfidentialMessage { get; set; }
        public PasswordMode PasswordMode { get; set; }
        public string Password { get; set; }
    }

    public class Recipient
    {
        public Recipient(string emailAddress, bool enableQuick)
        {
            EmailAddress = emailAddress;
            EnableQuick = enableQuick;
        }

        internal string EmailAddress { get; }
        internal bool EnableQuick { get; }
    }

    /// <summary>What went wrong with a transfer on the server; also sent back to it with <see cref="Client.UpdateTransferError"/>.</summary>
    public class TransferError
    {
        public ICollection<string> PreProcessingRemovedFiles { get; internal set; } = new List<string>();
        public ICollection<string> FailedArchivingRemoved { get; internal set; } = new List<string>();
        public bool AllFilesRemoved { get; internal set; }
        public ICollection<PreProcessingOutputInfo> PreProcessingOutputs { get; internal set; } = new List<PreProcessingOutputInfo>();
        public bool SenderNotificationFailed { get; set; }
    }

    /// <summary>The server's pre-processing output for one file of a transfer.</summary>
    public class PreProcessingOutputInfo
    {
        public PreProcessingOutputInfo(string transferFileName, string message)
        {
            TransferFileName = transferFileName;
            PreProcessingOutput = message;
        }

        public string TransferFileName { get; }
        public string PreProcessingOutput { get; }
    }

    /// <summary>Progress of the file being uploaded (bytes of that file).</summary>
    public delegate void UploadProgressChangedHandler(string currentFileNo, string currentFileName, double bytesUploaded, double bytesTotal, long bytesPerSecond);

    /// <summary>The transfer is complete: download URL and e-mail address per recipient id, the generated password (Generated mode), errors, tracking id.</summary>
    public delegate void UploadCompleteHandler(IDictionary<string, string> urlMappings, IDictionary<string, string> smtpMappings, string serverGenPassword, TransferError transferError, string trackingId);

    public delegate void UploadInterruptedHandler(Exception exception);

    public delegate void UploadCancelledHandler();

    /// <summary>All files are on the server; it now finishes the transfer.</summary>
    public delegate void UploadFilesFinishedHandler();
}
