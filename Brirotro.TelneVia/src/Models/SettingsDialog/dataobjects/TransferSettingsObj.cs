using System;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;

namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// Object that holds the options chosen for a transfer.
    /// </summary>
    public class TransferSettingsObj
    {
        public DateTime DateRetentionPeriod { get; set; }
        public string RecipientLang { get; set; }

        public bool EncryptMessage { get; set; }
        public bool EncryptSubject { get; set; }
        public bool NotifyAboutDownload { get; set; }
        public bool ShowNameOfAttachments { get; set; }
        public bool ShowZipContent { get; set; }

        public PasswordOptions PasswordOption { get; set; }
        public bool SendPasswordViaSmsGateway { get; set; }

        public bool AddAttachmentToSentItem { get; set; }

        public EmailClassificationSettingsObj TransferClassification { get; set; }
    }
}
