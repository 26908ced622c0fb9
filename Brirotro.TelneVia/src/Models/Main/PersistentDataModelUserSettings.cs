using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;

namespace Brirotro.TelneVia.Models.Main
{
    /// <summary>PersistentDataModelUserSettings persistent model
    /// The settings of the user; ControllerSystemIOStatic saves them to and loads them from the user config file.
    /// </summary>
    public class PersistentDataModelUserSettings : ModelBase, IUserSettingsService
    {
        //Singleton
        public static PersistentDataModelUserSettings Instance { get { return instance; } }
        private static PersistentDataModelUserSettings instance = new PersistentDataModelUserSettings();

        private bool _circularProgressBarIsVisible;

        /// <summary>
        /// The configured Cryptshare accounts.
        /// </summary>
        public ObservableCollection<AccountSettingsObj> UserAccounts { get; set; } = new ObservableCollection<AccountSettingsObj>();

        /// <summary>
        /// The account being worked on (settings dialog, transfer).
        /// </summary>
        [XmlIgnore]
        public AccountSettingsObj ActiveUserAccount { get; set; }

        /// <summary>
        /// The mail accounts of Outlook, gathered while the add-in runs.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<AccountListObj> AvailableOutlookAccounts { get; } = new ObservableCollection<AccountListObj>();

        public GlobalUserSettings GlobalUserSettings { get; set; } = new GlobalUserSettings();

        public TransferSettingsObj LastTransferSettings { get; set; } = new TransferSettingsObj();

        public SmsGatewaySettings SmsGatewaySettings { get; set; } = new SmsGatewaySettings();

        public DownloadSettings DownloadSettings { get; set; } = new DownloadSettings();

        /// <summary>
        /// Folder of the Cryptshare client store.
        /// </summary>
        public string ClientStoreLocation { get; set; } = ApplicationPathController.GetAppDataFolder();

        public string UILanguage { get; set; } = "en-GB";

        /// <summary>
        /// Language packs of the servers: culture → version and time stamp of the downloaded file.
        /// </summary>
        public SerializableDictionary<string, LangValuePair> AvailableGuiLanguages { get; set; } = new SerializableDictionary<string, LangValuePair>();

        public string ContactSupportDefaultMail { get; set; }

        public bool UseDefaultEmailAccountOnly { get; set; }

        public int MaximumAttachedFilesToList { get; set; } = 100;
        public int MaximumZipItemsToList { get; set; } = 10;

        public string SentItemSubjectPrefix { get; set; }
        public string SentItemSubjectSuffix { get; set; }
        public bool MarkSentItemForDeletion { get; set; }
        public bool PlaceSentItemIntoDelegateMailboxSentFolder { get; set; }
        public bool PlaceSentItemIntoDefaultMailboxSentFolder { get; set; }
        public bool HideConfidentialContentInSentMail { get; set; }
        public bool SuppressSentSizeWarning { get; set; }

        public bool TrustDownloadedFiles { get; set; }
        public bool TrustLocalDirectories { get; set; }

        public bool SuppressUserCredentialsDialog { get; set; }
        public bool SuppressAutomaticDownloadManagerActivation { get; set; }
        public int LastTransferManagerView { get; set; }
        public int DefaultTransferManagerListSize { get; set; }
        public bool HideCompletedDownloads { get; set; }

        public int SearchDelayTimerSecondsDelegateMailbox { get; set; } = 60;
        public int SearchDelayTimerSecondsNewNotifications { get; set; }
        public DateTime DateOfLastOutlookShutdown { get; set; }

        /// <summary>
        /// Whether download links in notification mails are rerouted through the cryptshare: URL scheme.
        /// </summary>
        public bool UseCustomUriScheme { get; set; }
        public string UriSchemeCustomUrl { get; set; }

        [XmlIgnore]
        public bool CircularProgressBarIsVisible
        {
            get { return _circularProgressBarIsVisible; }
            set
            {
                _circularProgressBarIsVisible = value;
                OnPropertyChanged("CircularProgressBarIsVisible");
            }
        }
    }
}
