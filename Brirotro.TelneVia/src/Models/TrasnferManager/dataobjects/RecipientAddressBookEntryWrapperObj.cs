using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brirotro.TelneVia.Models.TrasnferManager.dataobjects
{
    /// <summary>
    /// A recipient of a transfer with the telephone numbers found in the address book, and the numbers chosen
    /// for sending the password by SMS.
    /// </summary>
    public class RecipientAddressBookEntryWrapperObj : ModelBase
    {
        private bool _isSelected;

        public string SmtpAddress { get; set; }
        public string FirstName { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Kind and number of each telephone number of the address book entry.
        /// </summary>
        [XmlIgnore]
        public List<Tuple<string, string>> ListOfTelephoneNumbers { get; set; } = new List<Tuple<string, string>>();

        public List<string> SelectedTelephoneNumbers { get; set; } = new List<string>();

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Whether a number is entered for this recipient.
        /// </summary>
        public bool HasContent { get; set; }

        /// <summary>
        /// The transfer id the server gave this recipient.
        /// </summary>
        public string TransferID { get; set; }
    }
}
