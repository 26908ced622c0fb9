using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using Cryptshare.API;
using NLog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Models.TrasnferManager.dataobjects
{
    public class TransferUploadInfoObj : ModelBase, ITransferInfoObject
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This is a unique identifier for every single upload
        /// It is the key for the transfer manager dictionary
        /// </summary>
        public string UploadID { get; set; }

        private string _senderSmtpAddress;
        private string _sentOnBehalfSmtpAddress;
        private string _headerToolTip;
        private string _recipients;
        private TransferUploadErrorStatus _errorStatus = new TransferUploadErrorStatus();
        private bool _canceled;
        private string _transferPassword;
        private bool _transferPasswordIsNotLogged;
        private bool _showNoPasswordHint;
        private bool _showPasswordEncErrorHint;
        private DateTime _availableToDate;
        private bool _inProgress;
        private bool _uploadUnAvailable;
        private bool _uploadAvailable;
        private string _draftMessageEntryID;
        private string _sentMessageEntryID;
        private double _totalSize;
        private DateTime _sentDateStart;
        private DateTime _sentDateStop;
        private string _sentDateDuration;
        private bool _successSent;
        private string _subject;
        private double _currentProgress;
        private string _currentProgressString;
        private double _bytesUploaded;
        private Dictionary<String, TransferUploadFileInfoObj> _fileListUpdate;
        private ObservableCollection<TransferUploadFileInfoObj> _fileList;
        private string _folderPath;
        private string _trackingId;
        private Visibility _hideOnTransferCancel = Visibility.Collapsed;
        private readonly List<string> _recipientsList = new List<string>();
        private List<string> _recipientsTO = new List<string>();
        private List<string> _recipientsCC = new List<string>();
        private List<string> _recipientsBCC = new List<string>();
        private List<RecipientAddressBookEntryWrapperObj> _recipientListAddressBookEntry;
        public string RecipientLanguage { get; set; } = CultureInfo.CurrentUICulture.ToString();
        private bool _processingOnServer;
        private bool _uploadRevoked;
        private DateTime _uploadRevokedDateTime;

        public TransferUploadInfoObj()
        {
            QuickEnabledRecipients = new SerializableDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            PropertyChanged += DerivedPropertyChanged;
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        public TransferUploadInfoObj(string uploadID)
        {
            this.UploadID = uploadID;
            _fileListUpdate = new Dictionary<String, TransferUploadFileInfoObj>();
            _fileList = new ObservableCollection<TransferUploadFileInfoObj>();
            _fileList.CollectionChanged += _fileList_CollectionChanged;
            QuickEnabledRecipients = new SerializableDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            PropertyChanged += DerivedPropertyChanged;
        }

        private void _fileList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                this.TotalSize = 0;
                foreach (TransferUploadFileInfoObj fileInfo in _fileList)
                {
                    this.TotalSize += fileInfo.FileSize;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, $"Failed to process '{nameof(_fileList_CollectionChanged)}'!");
            }
        }

        /// <summary>
        /// This field it the error state of the upload
        /// </summary>
        public TransferUploadErrorStatus ErrorStatus
        {
            get { return _errorStatus; }
            set
            {
                _errorStatus = value;
                OnPropertyChanged("ErrorStatus");
            }
        }

        /// <summary>
        /// The current location that contains all pending emails.
        /// </summary>
        [XmlIgnore]
        public string PendingEmailLocation
        {
            get
            {
                return TrackingId != null ? Path.Combine(Path.Combine(ApplicationPathController.GetAppDataFolder(), "pending-emails"), TrackingId) : null;
            }
        }

        /// <summary>
        /// Whether any pending emails exist for this upload.
        /// </summary>
        [XmlIgnore]
        public bool PendingEmailsAvailable
        {
            get
            {
                if (PendingEmailLocation == null) return false;

                string recipientNotificationsDirectory = Path.Combine(PendingEmailLocation, "recipient-notifications");
                return Directory.Exists(recipientNotificationsDirectory) && Directory.GetFiles(recipientNotificationsDirectory, "*.msg").Length > 0;
            }
        }

        /// <summary>
        /// This field is the error state of the upload that is visible
        /// The setter of this property will also had some functionality that will help the user form the GUI set the error states in a more natural way
        /// </summary>
        [XmlIgnore]
        public UploadErrorState ErrorState
        {
            get { return ErrorStatus.State; }
            set
            {
                ErrorStatus.State = value;
                OnPropertyChanged("ErrorState");
                switch (value)
                {
                    case UploadErrorState.NotSent:
                    case UploadErrorState.OK:
                    case UploadErrorState.Resumed:
                        UploadAvailable = true;
                        break;
                    case UploadErrorState.BadState:
                    case UploadErrorState.Canceled:
                        Canceled = true;
                        UploadAvailable = false;
                        break;
                }
            }
        }

        /// <summary>
        /// bool flag if upload is available for retrieval or not
        /// </summary>
        [XmlIgnore]
        public bool UploadAvailableForRetrieval => (ErrorState == UploadErrorState.OK || ErrorState == UploadErrorState.Resumed) && UploadAvailable;

        /// <summary>
        /// Field used to give a notification to those listeners that need to know when a upload s fully redable
        /// </summary>
        [XmlIgnore]
        public bool FullUploadAvailableForRetrieval => ErrorState == UploadErrorState.OK && UploadAvailable;

        /// <summary>
        /// Field used to notify that the uploaded files are not complete but are readable
        /// </summary>
        [XmlIgnore]
        public bool PartialUploadAvailableForRetrieval => ErrorState == UploadErrorState.Resumed && UploadAvailable;

        /// <summary>
        /// Field used to notify listeners that user input is pending and the necessary emails are available
        /// </summary>
        [XmlIgnore]
        public bool UserInputPendingAndPossible => ErrorState == UploadErrorState.PendingUserInput && UploadAvailable && PendingEmailsAvailable;

        /// <summary>
        /// Whether all files of the upload were removed by the system (e.g. they were infected).
        /// </summary>
        [XmlIgnore]
        public bool AllFilesWereRemoved => ErrorState == UploadErrorState.AllFilesRemoved;

        /// <summary>
        /// This event is used to update fields to the outside world
        /// </summary>
        private void DerivedPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "ErrorState":
                    OnPropertyChanged("UploadAvailableForRetrieval");
                    OnPropertyChanged("FullUploadAvailableForRetrieval");
                    OnPropertyChanged("PartialUploadAvailableForRetrieval");
                    OnPropertyChanged("UserInputPendingAndPossible");
                    break;
                case "UploadAvailable":
                    OnPropertyChanged("UploadAvailableForRetrieval");
                    OnPropertyChanged("FullUploadAvailableForRetrieval");
                    OnPropertyChanged("PartialUploadAvailableForRetrieval");
                    break;
            }
        }

        /// <summary>
        /// Express the SmtpAddress of the PhysicalSender
        /// </summary>
        public string SenderSmtpAddress
        {
            get { return _senderSmtpAddress; }
            set
            {
                _senderSmtpAddress = value;
                OnPropertyChanged("SenderSmtpAddress");
            }
        }

        /// <summary>
        /// This field excpress the SentRepresenting sender SMTP address
        /// </summary>
        public string SentOnBehalfSmtpAddress
        {
            get { return _sentOnBehalfSmtpAddress; }
            set
            {
                _sentOnBehalfSmtpAddress = value;
                OnPropertyChanged("SentOnBehalfSmtpAddress");
            }
        }

        /// <summary>
        /// This property wil build up a compose tool tip so that the user can see all fo the recipients that have had the files send to them
        /// </summary>
        public string HeaderToolTip
        {
            get
            {
                if (String.IsNullOrEmpty(_headerToolTip))
                    _headerToolTip = BuildHeaderTooltip();

                return _headerToolTip;
            }
        }

        private string BuildHeaderTooltip()
        {
            StringBuilder sb = new StringBuilder();

            if (RecipientsTO.Count > 0)
            {
                sb.Append(LanguageDictionary.Current.Translate<string>("TOLabelToolTip", "Text") + ": \n");
                AppendRecipients(sb, RecipientsTO);
            }
            if (RecipientsCC.Count > 0)
            {
                sb.Append(LanguageDictionary.Current.Translate<string>("CCLabelToolTip", "Text") + ": \n");
                AppendRecipients(sb, RecipientsCC);
            }
            if (RecipientsBCC.Count > 0)
            {
                sb.Append(LanguageDictionary.Current.Translate<string>("BCCLabelToolTip", "Text") + ": \n");
                AppendRecipients(sb, RecipientsBCC);
            }

            return sb.ToString();
        }

        private static void AppendRecipients(StringBuilder sb, List<string> recipients)
        {
            foreach (string recipient in recipients)
                sb.Append(recipient + (recipients.Last().Equals(recipient) ? " \n" : "; "));
        }

        /// <summary>
        /// This field will append all of the recipients into one readable string
        /// </summary>
        public string Recipients
        {
            get
            {
                if (String.IsNullOrEmpty(_recipients))
                {
                    var sb = new StringBuilder();
                    foreach (string recipient in RecipientsTO)
                    {
                        sb.Append(recipient);
                        sb.Append("; ");
                    }
                    foreach (string recipient in RecipientsCC)
                    {
                        sb.Append(recipient);
                        sb.Append("; ");
                    }
                    foreach (string recipient in RecipientsBCC)
                    {
                        sb.Append(recipient);
                        sb.Append("; ");
                    }

                    _recipients = sb.ToString().TrimEnd();
                    if (_recipients.Length > 0)
                        _recipients = _recipients.Remove(_recipients.Length - 1);
                }

                return _recipients;
            }
        }

        /// <summary>
        /// This field is holds all of the recipients in one list
        /// </summary>
        public List<string> RecipientsList
        {
            get
            {
                if (_recipientsList.Count <= 0)
                {
                    _recipientsList.AddRange(RecipientsTO);
                    _recipientsList.AddRange(RecipientsCC);
                    _recipientsList.AddRange(RecipientsBCC);
                }

                return _recipientsList;
            }
        }

        /// <summary>
        /// A list of email addresses whose recipient have been added to the TO field
        /// </summary>
        public List<string> RecipientsTO
        {
            get { return _recipientsTO; }
            set
            {
                _recipientsTO = value;
                OnPropertyChanged("RecipientsTO");
            }
        }

        /// <summary>
        /// A list of email addresses whose recipient have been added to the CC field
        /// </summary>
        public List<string> RecipientsCC
        {
            get { return _recipientsCC; }
            set
            {
                _recipientsCC = value;
                OnPropertyChanged("RecipientsCC");
            }
        }

        /// <summary>
        /// A list of email addresses whose recipient have been added to the BCC field
        /// </summary>
        public List<string> RecipientsBCC
        {
            get { return _recipientsBCC; }
            set
            {
                _recipientsBCC = value;
                OnPropertyChanged("RecipientsBCC");
            }
        }

        /// <summary>
        /// Indicates if this upload was canceled
        /// </summary>
        public bool Canceled
        {
            get { return _canceled; }
            set
            {
                _canceled = value;
                OnPropertyChanged("Canceled");
            }
        }

        /// <summary>
        /// The string used as a password for the current files uploaded
        /// </summary>
        public string TransferPassword
        {
            get { return _transferPassword; }
            set
            {
                _transferPassword = value;
                OnPropertyChanged("TransferPassword");
            }
        }

        /// <summary>
        /// This value is used by the serializer to determine if the TrasnferPassword field should be serialized or not
        /// </summary>
        public bool ShouldSerializeTransferPassword()
        {
            return !TransferPasswordIsNotLogged;
        }

        /// <summary>
        /// The flag if the password to this upload should be logged (serialized) or not
        /// </summary>
        public bool TransferPasswordIsNotLogged
        {
            get { return _transferPasswordIsNotLogged; }
            set
            {
                _transferPasswordIsNotLogged = value;
                OnPropertyChanged("TransferPasswordIsNotLogged");
            }
        }

        /// <summary>
        /// This property is used to express the intention if the explainative flag that the password couldn't be sent by mail because no address exists for the user
        /// </summary>
        public bool ShowNoPasswordHint
        {
            get { return _showNoPasswordHint; }
            set
            {
                _showNoPasswordHint = value;
                OnPropertyChanged("ShowNoPasswordHint");
            }
        }

        /// <summary>
        /// This property is used to express the intention if the explainative flag if the mail couldn't be encrypted for the user
        /// </summary>
        public bool ShowPasswordEncErrorHint
        {
            get { return _showPasswordEncErrorHint; }
            set
            {
                _showPasswordEncErrorHint = value;
                OnPropertyChanged("ShowPasswordEncErrorHint");
            }
        }

        /// <summary>
        /// This field is the value of the available to date field
        /// </summary>
        public DateTime AvailableToDate
        {
            get { return _availableToDate; }
            set
            {
                _availableToDate = value;
                OnPropertyChanged("AvailableToDate");
            }
        }

        /// <summary>
        /// An flag to indicate if an upload is inProgress or not
        /// </summary>
        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                if (value)
                {
                    UploadAvailable = false;
                    UploadUnAvailable = false;
                }
                OnPropertyChanged("InProgress");
            }
        }

        /// <summary>
        /// A flag to indicate if an upload has finished but with an error and can not be fetched by the user
        /// </summary>
        public bool UploadUnAvailable
        {
            get { return _uploadUnAvailable; }
            set
            {
                _uploadUnAvailable = value;
                if (value)
                {
                    InProgress = false;
                    UploadAvailable = false;
                }
                OnPropertyChanged("UploadUnAvailable");
            }
        }

        /// <summary>
        /// A flag to indicate if a upload can be fetched by the ser and is not in progress or was unsuccessful
        /// </summary>
        public bool UploadAvailable
        {
            get { return _uploadAvailable; }
            set
            {
                _uploadAvailable = value;
                if (value)
                {
                    InProgress = false;
                    UploadUnAvailable = false;
                }
                OnPropertyChanged("UploadAvailable");
            }
        }

        /// <summary>
        /// EntryID of the Draft mail until the transfer is completed
        /// </summary>
        public string DraftMessageEntryID
        {
            get { return _draftMessageEntryID; }
            set
            {
                _draftMessageEntryID = value;
                OnPropertyChanged("DraftMessageEntryID");
            }
        }

        /// <summary>
        /// EntryID of the sent cover mail from Cyrptshare for Outlook
        /// </summary>
        public string SentMessageEntryID
        {
            get { return _sentMessageEntryID; }
            set
            {
                _sentMessageEntryID = value;
                OnPropertyChanged("SentMessageEntryID");
            }
        }

        /// <summary>
        /// This field is the value of the total size in bytes for an upload
        /// </summary>
        public double TotalSize
        {
            get { return _totalSize; }
            set
            {
                _totalSize = value;
                OnPropertyChanged("TotalSize");
            }
        }

        /// <summary>
        /// This property will get the string of the total size for an upload with units
        /// </summary>
        public string TotalSizeString
        {
            get
            {
                try
                {
                    return FileDetailsHelper.GetFileSizeAsStringWithUnit(TotalSize);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Failed to get the file size as string!");
                    return "";
                }
            }
        }

        /// <summary>
        /// The start timestamp of a upload
        /// </summary>
        public DateTime SentDateStart
        {
            get { return _sentDateStart; }
            set
            {
                _sentDateStart = value;
                OnPropertyChanged("SentDateStart");
            }
        }

        /// <summary>
        /// The stop timestamp of the upload
        /// </summary>
        public DateTime SentDateStop
        {
            get { return _sentDateStop; }
            set
            {
                _sentDateStop = value;
                OnPropertyChanged("SentDateStop");
            }
        }

        public string SentDateDuration
        {
            get { return _sentDateDuration; }
            set
            {
                _sentDateDuration = value;
                OnPropertyChanged("SentDateDuration");
            }
        }

        public bool SuccessSent
        {
            get { return _successSent; }
            set
            {
                _successSent = value;
                OnPropertyChanged("SuccessSent");
            }
        }

        /// <summary>
        /// The original subject of the upload
        /// Used when a pending status is resolved
        /// </summary>
        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }

        /// <summary>
        /// The subject of the mail as it will be send out in an encrypted mail
        /// </summary>
        public string EncryptedSubject { get; set; }

        /// <summary>
        /// The current progress of a upload
        /// </summary>
        public double CurrentProgress
        {
            get { return _currentProgress; }
            set
            {
                _currentProgress = value;
                CurrentProgressString = value.ToString() + " %";
                OnPropertyChanged("CurrentProgress");
            }
        }

        /// <summary>
        /// The current progress string together with '%'
        /// </summary>
        [XmlIgnore]
        public string CurrentProgressString
        {
            get { return _currentProgressString; }
            set
            {
                _currentProgressString = value;
                OnPropertyChanged("CurrentProgressString");
            }
        }

        /// <summary>
        /// The current amount of bytes uploaded
        /// </summary>
        [XmlIgnore]
        public double BytesUploaded
        {
            get { return _bytesUploaded; }
            set
            {
                _bytesUploaded = value;
                OnPropertyChanged("BytesUploaded");
            }
        }

        /// <summary>
        /// This is an UploadID to file list mapping that contains the newest data for all uploads
        /// </summary>
        [XmlIgnore]
        public Dictionary<String, TransferUploadFileInfoObj> FileListUpdate
        {
            get { return _fileListUpdate; }
            set
            {
                _fileListUpdate = value;
                OnPropertyChanged("FileListUpdate");
            }
        }

        /// <summary>
        /// This field holds the data for all of the file that are selected for an upload
        /// </summary>
        public ObservableCollection<TransferUploadFileInfoObj> FileList
        {
            get { return _fileList; }
            set
            {
                _fileList = value;
                OnPropertyChanged("FileList");
            }
        }

        /// <summary>
        /// A reference to the current cstransport client
        /// </summary>
        [XmlIgnore]
        public Cryptshare.API.Client ClientReference { get; set; }

        /// <summary>
        /// A reference to the attachment list in the main dialog
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<AttachmentObj> AttachmentList { get; set; }

        /// <summary>
        /// The location of the upload's directory.
        /// </summary>
        public string FolderPath
        {
            get { return this._folderPath; }
            set
            {
                this._folderPath = value;
                OnPropertyChanged("FolderPath");
            }
        }

        /// <summary>
        /// The classification label that was used for the transfer
        /// </summary>
        public string ClassificationLabel { get; set; }

        /// <summary>
        /// The classification label's color
        /// </summary>
        public int ClassificationColorID { get; set; }

        /// <summary>
        /// The email address of the delegation mailbox that was used for the transfer
        /// </summary>
        public string DelegationMailboxSenderName { get; set; }

        /// <summary>
        /// This field is used to supply a custom tracking id by Brirotro ESB
        /// </summary>
        public string TrackingId
        {
            get { return _trackingId; }
            set
            {
                _trackingId = value;
                HideOnTransferCancel = !string.IsNullOrEmpty(_trackingId) ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("TrackingId");
            }
        }

        /// <summary>
        /// This field will determine if the cancel button will be visible or not
        /// </summary>
        [XmlIgnore]
        public Visibility HideOnTransferCancel
        {
            get { return _hideOnTransferCancel; }
            set
            {
                _hideOnTransferCancel = value;
                OnPropertyChanged("HideOnTransferCancel");
            }
        }

        /// <summary>
        /// recipient AddressBookEntry list for all the available recipient in the mail.
        /// </summary>
        public List<RecipientAddressBookEntryWrapperObj> RecipientListAddressBookEntries
        {
            get
            {
                if (_recipientListAddressBookEntry == null)
                {
                    _recipientListAddressBookEntry = new List<RecipientAddressBookEntryWrapperObj>();
                }

                return _recipientListAddressBookEntry;
            }
        }

        public SerializableDictionary<string, bool> QuickEnabledRecipients { get; set; }

        public bool QuickTransfer
        {
            get
            {
                return QuickEnabledRecipients.Select(entry => entry.Value).Any(quickEnabled => quickEnabled);
            }
        }

        public bool PureQuickTransfer { get; set; }

        public bool ShouldShowIsSecuredByQuickTechnology => PasswordBased == true && QuickTransfer && PureQuickTransfer;

        public string FilterAddress => SenderSmtpAddressLabel;

        public bool? PasswordBased { get; set; }

        [XmlIgnore]
        public Visibility IsQuickTransferIndicatorVisibility
        {
            get { return ShouldShowIsSecuredByQuickTechnology ? Visibility.Visible : Visibility.Hidden; }
        }

        [XmlIgnore]
        public Visibility IsOneTimePasswordTransferIndicatorVisibility
        {
            get { return PasswordBased == true && !ShouldShowIsSecuredByQuickTechnology ? Visibility.Visible : Visibility.Hidden; }
        }

        [XmlIgnore]
        public Visibility IsNoPasswordTransferIndicatorVisibility
        {
            get { return (!QuickTransfer || !ShouldShowIsSecuredByQuickTechnology) && PasswordBased == false ? Visibility.Visible : Visibility.Hidden; }
        }

        [XmlIgnore]
        public Visibility LegacyIndicatorVisibility
        {
            get { return PasswordBased == null && QuickTransfer == false ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// A bool indicator to tell if the current operation is still being processed by the server
        /// </summary>
        [XmlIgnore]
        public bool ProcessingOnServer
        {
            get { return _processingOnServer; }
            set
            {
                _processingOnServer = value;
                OnPropertyChanged("ProcessingOnServer");
            }
        }

        /// <summary>
        /// If the notification email shows the file names in its body
        /// </summary>
        public bool ShowFileNamesInNotificationEmail { get; set; }

        public string ServerUrl { get; set; }

        /// <summary>
        /// Wheather this upload was revoked
        /// </summary>
        public bool UploadRevoked
        {
            get { return _uploadRevoked; }
            set
            {
                this._uploadRevoked = value;
                OnPropertyChanged("UploadRevoked");
            }
        }

        /// <summary>
        /// The time at which the upload was last revoked
        /// </summary>
        public DateTime UploadRevokedDateTime
        {
            get { return _uploadRevokedDateTime; }
            set
            {
                _uploadRevokedDateTime = value;
                OnPropertyChanged("UploadRevokedDateTime");
            }
        }

        /// <summary>
        /// The smtp address that is visible to the senders.
        /// </summary>
        [XmlIgnore]
        public string SenderSmtpAddressLabel
        {
            get
            {
                return String.IsNullOrEmpty(SentOnBehalfSmtpAddress) ? SenderSmtpAddress : SentOnBehalfSmtpAddress;
            }
        }

        /// <summary>
        /// Notify listeners about updated views (e.g. because a new transfer version was present).
        /// </summary>
        public void UpdateViews()
        {
            OnPropertyChanged("UserInputPendingAndPossible");
        }
    }
}
