/*
 * Builds and walks the ordered page sequence of the transfer dialog window. The constructor
 * creates every view once, bound to the window. InitializeViewChain picks the leading pages for a
 * scenario and always appends transfer settings. It adds number selection only when the SMS
 * gateway feature setting is on, then sets the back/cancel button flags and shows page 0.
 * NextPage, PreviousPage and NavigateToPage move CurrentPage inside the list bounds and pass the
 * chosen view to the window's page transition control. Navigation does nothing until
 * InitializeViewChain has filled the list.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Views.TransferDialog;
using Brirotro.TelneVia.Windows;
using NLog;

namespace Brirotro.TelneVia.Controllers.TransferDialog
{
    public class ControllerNavigationTransferDialog
    {
        #region Private fields

        ///////////////////////////////
        #region Declarations

        private static Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly ViewRecipients _viewRecipients;

        /// <summary>
        /// List position is page order, and CurrentPage is an index into this list.
        /// </summary>
        private readonly List<UserControl> _viewChain; //Collection of user screens in right order
        private readonly WindowTransferDialog _winTransDia;

        #endregion
        ///////////////////////////////

        #endregion
        #region Properties
        public ViewAttachments ViewAttachments { get; private set; }

        public ViewNumberSelection ViewNumberSelection { get; private set; }

        public ViewTransferSettings ViewTransferSettings { get; private set; }
        #endregion

        /// <summary>
        /// Assigning this directly does not show a page; only the navigation methods call ShowPage.
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// Views are created once here and reused whenever the chain is rebuilt, so their state
        /// carries over between rebuilds.
        /// </summary>
        public ControllerNavigationTransferDialog(WindowTransferDialog winTransDia)
        {
            _logger.Debug("Initializing ControllerNavigationTransferDialog...");
            _winTransDia = winTransDia;
            _viewChain = new List<UserControl>();
            _viewRecipients = new ViewRecipients(_winTransDia);
            ViewAttachments = new ViewAttachments(_winTransDia);
            ViewTransferSettings = new ViewTransferSettings(_winTransDia);
            ViewNumberSelection = new ViewNumberSelection(_winTransDia);
        }

        public void InitializeViewChain(ViewScenarios scenarios)
        {
            _logger.Debug("Setting up view chain...");
            // Cleared first so calling this again replaces the chain instead of appending to it.
            _viewChain.Clear();
            // A scenario matching no case adds no leading page, so the chain starts at transfer
            // settings. Example: AttachmentsOnly with SMS on gives [Attachments, TransferSettings,
            // NumberSelection].
            switch (scenarios)
            {
                case ViewScenarios.RecipientsAndAttachments:
                    _viewChain.Add(_viewRecipients);
                    _viewChain.Add(ViewAttachments);
                    break;
                case ViewScenarios.DeclinedRecipientsOnly:
                    _viewChain.Add(_viewRecipients);
                    break;
                case ViewScenarios.AttachmentsOnly:
                    _viewChain.Add(ViewAttachments);
                    break;
            }
            _viewChain.Add(ViewTransferSettings);
            // The setting is read only while the chain is built, so a later change takes effect on
            // the next InitializeViewChain call.
            if (PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ActivateSmsGatewayFeature)
            {
                _viewChain.Add(ViewNumberSelection);
            }
            // Button flags are set before page 0 is shown.
            SetVisibilityState();
            NavigateToPage(0);
        }

        /// <summary>
        /// A view shows Back only when it is not the first page. IndexOf returns -1 for a view not
        /// in the chain, which also falls to the Cancel branch. Example: RecipientsAndAttachments
        /// puts attachments at index 1, so it gets Back.
        /// </summary>
        private void SetVisibilityState()
        {
            _logger.Debug("Setting visibility state...");
            //TransferSettingsDialog
            if (_viewChain.IndexOf(ViewTransferSettings) > 0)
            {
                _winTransDia.DynamicDataModelTransferDialog.TransferDialogVisiBtnBack = true;
                _winTransDia.DynamicDataModelTransferDialog.TransferDialogVisiBtnCancel = false;
            }
            else
            {
                _winTransDia.DynamicDataModelTransferDialog.TransferDialogVisiBtnBack = false;
                _winTransDia.DynamicDataModelTransferDialog.TransferDialogVisiBtnCancel = true;
            }

            //AttachmentsDialog
            if (_viewChain.IndexOf(ViewAttachments) > 0)
            {
                _winTransDia.DynamicDataModelTransferDialog.AttachmentsDialogVisiBtnBack = true;
                _winTransDia.DynamicDataModelTransferDialog.AttachmentsDialogVisiBtnCancel = false;
            }
            else
            {
                _winTransDia.DynamicDataModelTransferDialog.AttachmentsDialogVisiBtnBack = false;
                _winTransDia.DynamicDataModelTransferDialog.AttachmentsDialogVisiBtnCancel = true;
            }
        }

        public void NextPage()
        {
            _logger.Trace("Showing next page...");
            // On the last page this is a no-op; it never wraps around.
            if (CurrentPage < _viewChain.Count - 1)
            {
                CurrentPage++;
                _winTransDia.PageTransitionControl.ShowPage(_viewChain[CurrentPage]);
            }
        }

        public void PreviousPage()
        {
            _logger.Trace("Showing previous page...");
            // On the first page this is a no-op.
            if (CurrentPage > 0)
            {
                CurrentPage--;
                _winTransDia.PageTransitionControl.ShowPage(_viewChain[CurrentPage]);
            }
        }

        public void NavigateToPage(int pageNumber)
        {
            _logger.Debug($"Navigation to page {pageNumber}...");
            // An out-of-range number is ignored and leaves CurrentPage unchanged.
            if (pageNumber <= _viewChain.Count - 1 && pageNumber >= 0)
            {
                CurrentPage = pageNumber;
                _winTransDia.PageTransitionControl.ShowPage(_viewChain[pageNumber]);
            }
        }

        public void CloseDialog()
        {
            _winTransDia?.Close();
        }
    }
}
