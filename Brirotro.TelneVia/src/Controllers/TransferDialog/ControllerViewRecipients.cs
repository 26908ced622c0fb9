/*
 * Handles the recipients page: toggling deletion marks, removing marked recipients, and clearing
 * declined recipients. Removal sweeps the accepted and declined lists and drops matching addresses
 * from the window's TO, CC and BCC lists. Declined recipients are cleared one per tick of a 50 ms
 * dispatcher timer, and the page then advances. Whenever the declined list ends up empty, layout
 * flags hide that area and widen the accepted list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Windows;

namespace Brirotro.TelneVia.Controllers.TransferDialog
{
    public class ControllerViewRecipients
    {
        #region Private fields

        ///////////////////////////////
        #region Declarations

        private readonly ObservableCollection<RecipientObj> _declinedRecipients;
        private readonly WindowTransferDialog _winTransDia;
        private readonly DispatcherTimer _timer;

        #endregion
        ///////////////////////////////

        #endregion

        public ControllerViewRecipients(WindowTransferDialog winTransDia)
        {
            _winTransDia = winTransDia;
            _timer = new DispatcherTimer();
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            _timer.Tick += timer_Tick;
            // Captured once from the model, so the timer removes from the collection held at
            // construction.
            _declinedRecipients = _winTransDia.DynamicDataModelTransferDialog.DeclinedRecipientList;
        }

        public void ChangeItemSelectedStatus(RecipientObj recipient)
        {
            if (recipient != null)
            {
                recipient.IsMarkedForDeletion = !recipient.IsMarkedForDeletion;
            }
        }

        public void AcceptRecipients()
        {
            _winTransDia.ControllerNavigationTransferDialog.NextPage();
        }

        public void RemoveRecipient(RecipientObj recipient)
        {
            // The argument is marked and then both lists are swept, so it goes from whichever list
            // holds it, along with any other marked recipients.
            recipient.IsMarkedForDeletion = true;
            RemoveRecipient(_winTransDia.DynamicDataModelTransferDialog.AcceptedRecipientList);
            RemoveRecipient(_winTransDia.DynamicDataModelTransferDialog.DeclinedRecipientList);
        }

        public void RemoveRecipient(ObservableCollection<RecipientObj> recipients)
        {

            for(int i = 0; i < recipients.Count; i++)
            {
                if (recipients[i].IsMarkedForDeletion)
                {
                    RecipientObj recipient = recipients[i];
                    string recipientAddress = recipient.EmailAddress;

                    recipients.Remove(recipient);
                    // Stepping back keeps the index on the item that shifted into the removed
                    // slot. Example: [A*, B*, C]: A goes, i returns to 0, and B is checked next.
                    i--;

                    // Addresses match case-insensitively, and every duplicate in each list is
                    // removed.
                    _winTransDia.RecipientsType.RecipientsTO.RemoveAll(x => x.Equals(recipientAddress, StringComparison.OrdinalIgnoreCase));
                    _winTransDia.RecipientsType.RecipientsCC.RemoveAll(x => x.Equals(recipientAddress, StringComparison.OrdinalIgnoreCase));
                    _winTransDia.RecipientsType.RecipientsBCC.RemoveAll(x => x.Equals(recipientAddress, StringComparison.OrdinalIgnoreCase));
                }
            }
            // Runs after each sweep, so it also fires after the accepted-list pass.
            if (_winTransDia.DynamicDataModelTransferDialog.DeclinedRecipientList.Count <= 0)
            {
                _winTransDia.DynamicDataModelTransferDialog.RecipientsDialogAcceptedRecipientsRowSpan = 2;
                _winTransDia.DynamicDataModelTransferDialog.RecipientsDialogVisiDeclinedRecipients = false;
            }
        }

        public void RemoveDeclinedRecipients()
        {
            _timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (_declinedRecipients.Count > 0)
            {
                // Removes one recipient from the end on each tick.
                _declinedRecipients.RemoveAt(_declinedRecipients.Count - 1);
                if (_winTransDia.DynamicDataModelTransferDialog.DeclinedRecipientList.Count <= 0)
                {
                    _winTransDia.DynamicDataModelTransferDialog.RecipientsDialogAcceptedRecipientsRowSpan = 2;
                    _winTransDia.DynamicDataModelTransferDialog.RecipientsDialogVisiDeclinedRecipients = false;
                }
            }
            else
            {
                // The tick after the list is empty advances the page and stops the timer; if the
                // list is already empty, the first tick does this.
                _winTransDia.ControllerNavigationTransferDialog.NextPage();
                _timer.Stop();
            }
        }
    }
}
