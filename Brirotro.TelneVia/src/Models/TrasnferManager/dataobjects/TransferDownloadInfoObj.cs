using System;
using System.Collections.Generic;
using System.Security;
using System.Xml.Serialization;
using Brirotro.TelneVia.Controllers.Main;
using Cryptshare.API;

namespace Brirotro.TelneVia.Models.TrasnferManager.dataobjects
{
    /// <summary>
    /// A received transfer (from its notification mail) and the state of its download.
    /// </summary>
    public class TransferDownloadInfoObj : ModelBase, ITransferInfoObject
    {
        private bool _inProgress;
        private bool _dataDownloaded;
        private bool _downloadExpired;
        private bool _downloadRevoked;
        private double _currentProgress;
        private double _progressTakeover;
        private bool _showDownloadButton;
        private bool _showImportButton;
        private bool _isInvisibleInSideBarWithDelay;

        public TransferDownloadInfoObj()
        {
        }

        public TransferDownloadInfoObj(string subject, string receivedMessageEntryID)
        {
            Subject = subject;
            ReceivedMessageEntryID = receivedMessageEntryID;
        }

        public string Subject { get; set; }
        public string Sender { get; set; }
        public string SenderMailAddress { get; set; }
        public string RecipientAccount { get; set; }
        public DateTime ReceivedDate { get; set; }
        public DateTime AvailableToDate { get; set; }
        public string AvailableToDateString { get; set; }
        public double TotalSize { get; set; }
        public string TrackingId { get; set; }
        public string TransferMetaId { get; set; }
        public bool PasswordBased { get; set; }

        /// <summary>
        /// EntryID of the notification mail and StoreID of its folder.
        /// </summary>
        public string ReceivedMessageEntryID { get; set; }
        public string OrigMsgStoreId { get; set; }

        /// <summary>
        /// EntryID of the mail imported from the transfer.
        /// </summary>
        public string ImportedMessageId { get; set; }

        /// <summary>
        /// The download link of the notification mail; with the password added it becomes the DownloadUrl.
        /// </summary>
        public string RequestUrl { get; set; }
        [XmlIgnore]
        public string DownloadUrl { get; set; }

        public bool IsQuickTransfer { get; set; }
        public bool IsQuickInvitationOutstanding { get; set; }
        [XmlIgnore]
        public RecipientQuickState QuickState { get; set; }
        [XmlIgnore]
        public SecureString QuickActivationPassword { get; set; }

        /// <summary>
        /// The file list the server answered: total size and per file its id and name.
        /// </summary>
        public double JsonTotalSize { get; set; }
        public List<List<string>> JsonFileInfo { get; set; }
        [XmlIgnore]
        public Queue<string> DownloadUrls { get; set; } = new Queue<string>();
        [XmlIgnore]
        public Queue<string> FileNames { get; set; } = new Queue<string>();
        public List<string> FileNamesForImport { get; set; } = new List<string>();

        public string FolderPath { get; set; }
        public string DownloadedZipLocation { get; set; }

        public bool DeleteAfterDwonload { get; set; }
        public bool HasFilePathLinkInEmail { get; set; }
        public bool ShouldDeleteNotficationMail { get; set; }
        public bool WasDeleteNotficationMail { get; set; }
        public bool AttachmentSizeExceedsPromtThreashold { get; set; }
        public DateTime RevokedDate { get; set; }

        /// <summary>
        /// The Cryptshare client of the recipient on the server the transfer lies on.
        /// </summary>
        public Client GetClient()
        {
            return ControllerServerIOStatic.GenerateClient(RecipientAccount, new Uri(RequestUrl).GetLeftPart(UriPartial.Authority));
        }

        [XmlIgnore]
        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                OnPropertyChanged("InProgress");
            }
        }

        public bool DataDownloaded
        {
            get { return _dataDownloaded; }
            set
            {
                _dataDownloaded = value;
                OnPropertyChanged("DataDownloaded");
            }
        }

        public bool DownloadExpired
        {
            get { return _downloadExpired; }
            set
            {
                _downloadExpired = value;
                OnPropertyChanged("DownloadExpired");
            }
        }

        public bool DownloadRevoked
        {
            get { return _downloadRevoked; }
            set
            {
                _downloadRevoked = value;
                OnPropertyChanged("DownloadRevoked");
            }
        }

        [XmlIgnore]
        public double CurrentProgress
        {
            get { return _currentProgress; }
            set
            {
                _currentProgress = value;
                OnPropertyChanged("CurrentProgress");
            }
        }

        [XmlIgnore]
        public double ProgressTakeover
        {
            get { return _progressTakeover; }
            set
            {
                _progressTakeover = value;
                OnPropertyChanged("ProgressTakeover");
            }
        }

        public bool ShowDownloadButton
        {
            get { return _showDownloadButton; }
            set
            {
                _showDownloadButton = value;
                OnPropertyChanged("ShowDownloadButton");
            }
        }

        public bool ShowImportButton
        {
            get { return _showImportButton; }
            set
            {
                _showImportButton = value;
                OnPropertyChanged("ShowImportButton");
            }
        }

        [XmlIgnore]
        public bool IsInvisibleInSideBarWithDelay
        {
            get { return _isInvisibleInSideBarWithDelay; }
            set
            {
                _isInvisibleInSideBarWithDelay = value;
                OnPropertyChanged("IsInvisibleInSideBarWithDelay");
            }
        }
    }
}
