/*
 * Holds one recipient address and a deletion mark that notifies bindings when it changes.
 */
namespace Brirotro.TelneVia.Models.TransferDialog.dataobjects
{
    public class RecipientObj : ModelBase
    {
        public RecipientObj(string address)
        {
            EmailAddress = address;
            // Assigning through the setter raises a change notification already during
            // construction.
            IsMarkedForDeletion = false;
        }
        /// <summary>
        /// A plain auto-property, so changing it notifies nothing.
        /// </summary>
        public string EmailAddress { get; set; }

        private bool _isMarkedForDeletion;
        public bool IsMarkedForDeletion
        {
            get
            {
                return _isMarkedForDeletion;
            }

            set
            {

                _isMarkedForDeletion = value;
                OnPropertyChanged("IsMarkedForDeletion");
            }
        }
    }
}
