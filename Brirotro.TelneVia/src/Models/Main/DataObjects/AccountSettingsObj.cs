using System;
using System.Collections.Generic;
using Brirotro.TelneVia.Custom.Helpers;

namespace Brirotro.TelneVia.Models.Main.DataObjects
{
    /// <summary>
    /// A Cryptshare account of the user: the sender address, its server and the sender's contact data.
    /// </summary>
    public class AccountSettingsObj : ModelBase, ICloneable
    {
        private string _firstName;
        private string _lastName;
        private string _senderPhone;

        public string EMailAddress { get; set; }

        public string ServerUrl { get; set; }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string FullName
        {
            get { return (FirstName + " " + LastName).Trim(); }
        }

        public string SenderPhone
        {
            get { return _senderPhone; }
            set
            {
                _senderPhone = value;
                OnPropertyChanged("SenderPhone");
            }
        }

        /// <summary>
        /// The address of the Outlook account that sends for this account (delegate mailboxes).
        /// </summary>
        public string ResponsibleOutlookAccountSMTP { get; set; }

        public DelegationType? SendOnBehalfDelegationType { get; set; }

        public DateTime? LastAcceptedTermsOfUse { get; set; }

        /// <summary>
        /// Cultures of the language packs that the server offers.
        /// </summary>
        public List<string> ServerLanguagePacks { get; } = new List<string>();

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
