using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Xml.Serialization;
using Cryptshare.API;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;

namespace Brirotro.TelneVia.Models.TrasnferManager
{
    /// <summary>DynamicDataModelTransferManagerList dynamic model
    /// The uploads and downloads of the transfer manager; the two lists are the transfer history that
    /// ControllerSystemIOStatic saves and loads.
    /// </summary>
    public class DynamicDataModelTransferManagerList
    {
        //Singleton
        public static DynamicDataModelTransferManagerList Instance { get { return instance; } }
        private static DynamicDataModelTransferManagerList instance = new DynamicDataModelTransferManagerList();

        public ObservableCollection<TransferDownloadInfoObj> ListOfDownloads { get; set; } = new ObservableCollection<TransferDownloadInfoObj>();

        public ObservableCollection<TransferUploadInfoObj> ListOfUploads { get; } = new ObservableCollection<TransferUploadInfoObj>();

        /// <summary>
        /// Running uploads and downloads, by upload id and by EntryID of the notification mail.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Tuple<TransferUploadInfoObj, Client>> ListOfUploadClients { get; } = new Dictionary<string, Tuple<TransferUploadInfoObj, Client>>();
        [XmlIgnore]
        public Dictionary<string, Tuple<TransferDownloadInfoObj, WebClient>> ListOfDownloadWebClients { get; } = new Dictionary<string, Tuple<TransferDownloadInfoObj, WebClient>>();

        /// <summary>
        /// Sender addresses to filter the upload list by.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<string> AvailableAccounts { get; } = new ObservableCollection<string>();

        [XmlIgnore]
        public string CopiedPassword { get; set; }
        [XmlIgnore]
        public bool WindowsLoginCorrect { get; set; }
        [XmlIgnore]
        public bool KeepInvisible { get; set; }

        /// <summary>
        /// Base of the keys that encrypt the stored transfer passwords and proxy credentials.
        /// </summary>
        [XmlIgnore]
        public string AlphaNumericSequence
        {
            get { return "ALPHANUMERIC_SEQUENCE_PLACEHOLDER"; }
        }
    }
}
