namespace Brirotro.TelneVia.Models
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using EmailClassification.DataObjects;
    using TransferDialog.dataobjects;

    /// <summary>DynamicModelAttachmentManager dynamic model
    /// The state of the Attachment-Manager of one compose window: its attachments, the zip progress and the Cryptshare state of the mail.
    /// </summary>
    public class DynamicModelAttachmentManager : ModelBase
    {
        private ObservableCollection<AttachmentObj> _attachments = new ObservableCollection<AttachmentObj>();
        public ObservableCollection<AttachmentObj> Attachments
        {
            get { return _attachments; }
            set
            {
                _attachments = value;
                OnPropertyChanged("Attachments");
            }
        }

        public bool IsCryptshareActive { get; set; }
        public bool IsSent { get; set; }

        // QUICK
        public bool IsVerificationQuickEnabled { get; set; }
        public bool RecoveryRequired { get; set; }
        public QuickRecoveryInformation RecoveryInformation { get; set; }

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

        private string _circularProgressBarContent2;
        public string CircularProgressBarContent2
        {
            get { return _circularProgressBarContent2; }
            set
            {
                _circularProgressBarContent2 = value;
                OnPropertyChanged("CircularProgressBarContent2");
            }
        }

        public void AttachmentAdd(AttachmentObj attachment)
        {
            Attachments.Add(attachment);
        }

        /// <summary>
        /// Returns the size of all attachments in megabyte.
        /// </summary>
        public double GetSizeInMB()
        {
            return Attachments.Sum(x => x.FileSize) / 1024.0 / 1024.0;
        }
    }
}
