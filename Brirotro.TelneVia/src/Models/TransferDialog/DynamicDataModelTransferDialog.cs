/*
 * Holds the state behind a transfer dialog: recipient and attachment collections, a policy object,
 * progress-bar text and visibility, transfer-size figures, percentages, arrow flags and button and
 * section visibility flags. Most setters store the value and then pass the property's own name to
 * OnPropertyChanged from ModelBase. The size properties are linked: setting AllowedTransferSize or
 * CurrentTransferSize also rewrites the matching formatted string and the over-size string, so
 * those strings stay in step with the two numbers. The string getters append " MB", so callers
 * read display text, while the setters take the bare number text.
 */
namespace Brirotro.TelneVia.Models.TransferDialog
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Net.Http;
    using Cryptshare.API;
    using EmailClassification.DataObjects;
    using Microsoft.Office.Interop.Outlook;
    using NLog;
    using TransferDialog.dataobjects;
    using TrasnferManager;
    using TrasnferManager.dataobjects;

    /// <summary>DynamicDataModelTransferDialog dynamic model
    /// This dynamic model initialize the transfer dialog view
    /// </summary>
    public class DynamicDataModelTransferDialog : ModelBase
    {
        /// <summary>
        /// Starts as an empty dictionary, so lookups work before anything is assigned; it is a
        /// plain auto-property and raises no change notification.
        /// </summary>
        public IDictionary<string, QuickConnectionState> QuickConnectionUserStates { get; set; } = new Dictionary<string, QuickConnectionState>();

        // Recipients Dialog
        private string _attachmentInfoString;
        public string AttachmentInfoString
        {
            get { return _attachmentInfoString;}
            set
            {
                _attachmentInfoString = value;
                OnPropertyChanged("AttachmentInfoString");
            }
        }

        /// <summary>
        /// Both recipient lists start empty rather than null. Adding to or removing from a list in
        /// place is reported through the collection's own CollectionChanged event, while assigning
        /// a new list goes through OnPropertyChanged.
        /// </summary>
        private ObservableCollection<RecipientObj> _declinedRecipientList = new ObservableCollection<RecipientObj>();
        public ObservableCollection<RecipientObj> DeclinedRecipientList
        {
            get { return _declinedRecipientList; }
            set
            {
                _declinedRecipientList = value;
                OnPropertyChanged("DeclinedRecipientList");
            }
        }

        private ObservableCollection<RecipientObj> _acceptedRecipientList = new ObservableCollection<RecipientObj>();
        public ObservableCollection<RecipientObj> AcceptedRecipientList
        {
            get { return _acceptedRecipientList; }
            set
            {
                _acceptedRecipientList = value;
                OnPropertyChanged("AcceptedRecipientList");
            }
        }

        // Attachments Dialog
        private ObservableCollection<AttachmentObj> _attachments = new ObservableCollection<AttachmentObj>();
        /// <summary>
        /// Same pattern as the recipient lists: starts empty, and replacing the whole collection
        /// notifies through OnPropertyChanged.
        /// </summary>
        public ObservableCollection<AttachmentObj> Attachments
        {
            get { return _attachments; }
            set
            {
                _attachments = value;
                OnPropertyChanged("Attachments");
            }
        }

        // Reference to empty outlook recipient Address entry
        public List<RecipientAddressBookEntryWrapperObj> RecipientListAddressBookEntryReference { get; set; }

        // Policies
        private WrapperPolicyObj _policyRuleDto;
        public WrapperPolicyObj PolicyRuleDto
        {
            get { return _policyRuleDto; }
            // Unlike the other setters, this one calls OnPropertyChanged, so a view will not pick
            // up a newly assigned policy object unless it re-reads the property.
            set { _policyRuleDto = value;}
        }

        private bool _encyptedMsgForced;
        public bool EncyptedMsgForced
        {
            get { return _encyptedMsgForced; }
            set
            {
                _encyptedMsgForced = value;
                OnPropertyChanged("EncyptedMsgForced");
            }
        }

        // Circular Progress Bar
        private string _circularProgressBarContent;
        public string CircularProgressBarContent
        {
            get { return _circularProgressBarContent; }
            set
            {
                _circularProgressBarContent = value;
                OnPropertyChanged("CircularProgressBarContent");
            }
        }

        // Circular Progress Bar
        private bool _circularProgressBarIsVisible;
        public bool CircularProgressBarIsVisible
        {
            get { return _circularProgressBarIsVisible; }
            set
            {
                _circularProgressBarIsVisible = value;
                OnPropertyChanged("CircularProgressBarIsVisible");
            }
        }

        // Attachment & Tranfer Size
        private string _attachmentMngDivLabel;
        public string AttachmentMngDivLabel {
            get { return _attachmentMngDivLabel; }
            set {
                _attachmentMngDivLabel = value;
                OnPropertyChanged("AttachmentMngDivLabel");
            }
        }

        /// <summary>
        /// Stored in the same unit as CurrentTransferSize; the two are only compared through the
        /// difference computed in both setters.
        /// </summary>
        private double _allowedTransferSize;
        public double AllowedTransferSize
        {
            get { return _allowedTransferSize; }
            set
            {
                // Formatting uses the current culture, so the decimal separator follows the user's
                // locale.
                _allowedTransferSize = value;
                AllowedTransferSizeString = _allowedTransferSize.ToString("0.0");
                // The difference is absolute, so the string is positive whether the transfer is
                // over or under the limit. Example: allowed 10 and current 12.34 give "2.3";
                // allowed 10 and current 7 give "3.0".
                TransferOverSizeString = Math.Abs(_currentTransferSize - _allowedTransferSize).ToString("0.0");
                OnPropertyChanged("AllowedTransferSize");
            }
        }

        private string _allowedTransferSizeString;
        public string AllowedTransferSizeString
        {
            // The unit is appended on every read, so a value still unset reads as " MB", and the
            // setter must receive the number text without its unit or the unit would appear twice.
            get { return _allowedTransferSizeString + " MB"; }
            set
            {
                _allowedTransferSizeString = value;
                OnPropertyChanged("AllowedTransferSizeString");
            }
        }

        private double _currentTransferSize;
        public double CurrentTransferSize
        {
            get { return _currentTransferSize; }
            set
            {
                // The derived strings are set before this property's own notification, so
                // listeners of CurrentTransferSize find the string properties already updated.
                _currentTransferSize = value;
                CurrentTransferSizeString = _currentTransferSize.ToString("0.0");
                // Uses the allowed size as it stands at this moment; if the allowed size is still
                // at its default of 0, the result simply equals the current size, for example 4.5
                // gives "4.5".
                TransferOverSizeString = Math.Abs(_currentTransferSize - _allowedTransferSize).ToString("0.0");
                OnPropertyChanged("CurrentTransferSize");
            }
        }

        private string _currentTransferSizeString;
        public string CurrentTransferSizeString
        {
            get { return _currentTransferSizeString + " MB"; }
            set
            {
                _currentTransferSizeString = value;
                OnPropertyChanged("CurrentTransferSizeString");
            }
        }

        private string _transferOverSizeString;
        public string TransferOverSizeString
        {
            // Like the other size strings, it holds only the number and gets " MB" added on read.
            get { return _transferOverSizeString + " MB"; }
            set
            {
                _transferOverSizeString = value;
                OnPropertyChanged("TransferOverSizeString");
            }
        }

        /// <summary>
        /// The percentage properties are stored as given; no code in this class computes them or
        /// checks that they add up or stay within 0 to 100.
        /// </summary>
        private double _percentAllowed;
        public double PercentAllowed
        {
            get { return _percentAllowed; }
            set
            {
                _percentAllowed = value;
                OnPropertyChanged("PercentAllowed");
            }
        }

        private double _percentDeclined;
        public double PercentDeclined
        {
            get { return _percentDeclined; }
            set
            {
                _percentDeclined = value;
                OnPropertyChanged("PercentDeclined");
            }
        }

        private double _percentDeleted;
        public double PercentDeleted
        {
            get { return _percentDeleted; }
            set
            {
                _percentDeleted = value;
                OnPropertyChanged("PercentDeleted");
            }
        }

        private double _percentNotDeleted;
        public double PercentNotDeleted
        {
            get { return _percentNotDeleted; }
            set
            {
                _percentNotDeleted = value;
                OnPropertyChanged("PercentNotDeleted");
            }
        }

        private double _percentToMuchDeleted;
        public double PercentToMuchDeleted
        {
            get { return _percentToMuchDeleted; }
            set
            {
                _percentToMuchDeleted = value;
                OnPropertyChanged("PercentToMuchDeleted");
            }
        }

        private double _percentToMuchNotDeleted;
        public double PercentToMuchNotDeleted
        {
            get { return _percentToMuchNotDeleted; }
            set
            {
                _percentToMuchNotDeleted = value;
                OnPropertyChanged("PercentToMuchNotDeleted");
            }
        }

        /// <summary>
        /// The green and red arrow flags are independent, so the class does not stop both from
        /// being true at once.
        /// </summary>
        private bool _transSizeIndicatorVisiGreenArrow;
        public bool TransSizeIndicatorVisiGreenArrow
        {
            get { return _transSizeIndicatorVisiGreenArrow; }
            set
            {
                _transSizeIndicatorVisiGreenArrow = value;
                OnPropertyChanged("TransSizeIndicatorVisiGreenArrow");
            }
        }

        private bool _transSizeIndicatorVisiRedArrow;
        public bool TransSizeIndicatorVisiRedArrow
        {
            get { return _transSizeIndicatorVisiRedArrow; }
            set
            {
                _transSizeIndicatorVisiRedArrow = value;
                OnPropertyChanged("TransSizeIndicatorVisiRedArrow");
            }
        }

        // Button Visibiltiy
        private bool _transferDialogVisiBtnCancel;
        /// <summary>
        /// Button visibility flags default to false, so every button starts hidden until set.
        /// </summary>
        public bool TransferDialogVisiBtnCancel
        {
            get { return _transferDialogVisiBtnCancel; }
            set
            {
                _transferDialogVisiBtnCancel = value;
                OnPropertyChanged("TransferDialogVisiBtnCancel");
            }
        }

        private bool _transferDialogVisiBtnBack;
        public bool TransferDialogVisiBtnBack
        {
            get { return _transferDialogVisiBtnBack; }
            set
            {
                _transferDialogVisiBtnBack = value;
                OnPropertyChanged("TransferDialogVisiBtnBack");
            }
        }

        private bool _attachmentsDialogVisiBtnCancel;
        public bool AttachmentsDialogVisiBtnCancel
        {
            get { return _attachmentsDialogVisiBtnCancel; }
            set
            {
                _attachmentsDialogVisiBtnCancel = value;
                OnPropertyChanged("AttachmentsDialogVisiBtnCancel");
            }
        }

        private bool _attachmentsDialogVisiBtnBack;
        public bool AttachmentsDialogVisiBtnBack
        {
            get { return _attachmentsDialogVisiBtnBack; }
            set
            {
                _attachmentsDialogVisiBtnBack = value;
                OnPropertyChanged("AttachmentsDialogVisiBtnBack");
            }
        }

        // Recipients Dialog
        private bool _recipientsDialogVisiDeclinedRecipients = true;
        public bool RecipientsDialogVisiDeclinedRecipients
        {
            get { return _recipientsDialogVisiDeclinedRecipients; }
            set
            {
                _recipientsDialogVisiDeclinedRecipients = value;
                OnPropertyChanged("RecipientsDialogVisiDeclinedRecipients");
            }
        }

        /// <summary>
        /// Starts at a span of one row; a value less than 1 is not rejected here.
        /// </summary>
        private int _recipientsDialogAcceptedRecipientsRowSpan = 1;
        public int RecipientsDialogAcceptedRecipientsRowSpan
        {
            get { return _recipientsDialogAcceptedRecipientsRowSpan; }
            set
            {
                _recipientsDialogAcceptedRecipientsRowSpan = value;
                OnPropertyChanged("RecipientsDialogAcceptedRecipientsRowSpan");
            }
        }
    }
}
