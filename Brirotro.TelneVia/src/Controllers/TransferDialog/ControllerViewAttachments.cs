/*
 * Drives the attachment page's size gauge. It sums the sizes of active attachments in megabytes
 * and splits 100 percent into allowed and declined shares through the dialog's dynamic data model.
 * InitializeTransferIndicator stores the allowed size, which CalculateFileDeletion reuses, so it
 * has to run first. Toggling an attachment flips the clicked item and every selected item, then
 * DetermineTransferSize recomputes the sum and hands it to CalculateFileDeletion.
 * CalculateFileDeletion clamps the shares and recolors the size labels. AcceptAttachments moves
 * the navigation controller to the next page.
 */
using System.Windows.Media;
using NLog;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Windows;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Controllers.TransferDialog
{
    public class ControllerViewAttachments
    {
        #region Private fields

        ///////////////////////////////
        #region Declarations

        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Zero until InitializeTransferIndicator stores it; CalculateFileDeletion depends on it.
        /// </summary>
        private double _allowedTransferSize;
        private double _overSize;
        private readonly WindowTransferDialog _winTransDia;
        private DynamicDataModelTransferDialog _dynDaModel;

        #endregion
        ///////////////////////////////

        #endregion

        public ControllerViewAttachments(WindowTransferDialog winTransDia)
        {
            _winTransDia = winTransDia;
            _dynDaModel = winTransDia.DynamicDataModelTransferDialog;
        }

        public void InitializeTransferIndicator(double allowedTransferSize, double transferSize)
        {
            _logger.Debug("Initializing transfer indicator...");
            _allowedTransferSize = allowedTransferSize;
            _overSize = transferSize - allowedTransferSize;
            // The allowed share is the allowed size as a percentage of the total. Example: allowed
            // 10, total 40 gives 25 allowed and 75 declined.
            _dynDaModel.PercentAllowed = (100.0 / transferSize) * _allowedTransferSize;
            _dynDaModel.PercentDeclined = 100 - _dynDaModel.PercentAllowed;
            _dynDaModel.TransSizeIndicatorVisiRedArrow = true;
            _dynDaModel.AttachmentMngDivLabel = LanguageDictionary.Current.Translate<string>("AttachmentMngDivUnderLabel", "Text");
        }

        public void CalculateFileDeletion(double transferSize)
        {
            _logger.Debug($"Calculating file deletion for transfer size ({transferSize})...");
            // Computed first and overwritten below when under the limit. Example: allowed 10,
            // total 5 computes 200 and -100, which the branch clamps to 100 and 0. A total of 0
            // yields infinity here, but 0 is below a positive allowed size, so the clamp replaces
            // it.
            _dynDaModel.PercentAllowed = (100.0 / transferSize) * _allowedTransferSize;
            _dynDaModel.PercentDeclined = 100 - _dynDaModel.PercentAllowed;
            _dynDaModel.CurrentTransferSize = transferSize;

            // The comparison is strict, so a total equal to the allowed size takes the second
            // branch with its other label and color.
            if (transferSize < _allowedTransferSize)
            {
                _dynDaModel.PercentAllowed = 100;
                _dynDaModel.PercentDeclined = 0;
                _dynDaModel.AttachmentMngDivLabel = LanguageDictionary.Current.Translate<string>("AttachmentMngDivOverLabel", "Text");
                _winTransDia.ControllerNavigationTransferDialog.ViewAttachments.lbOversize.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#397d2a");
                _winTransDia.ControllerNavigationTransferDialog.ViewAttachments.lbCurrentSize.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#397d2a");
            }
            else
            {
                _dynDaModel.AttachmentMngDivLabel = LanguageDictionary.Current.Translate<string>("AttachmentMngDivUnderLabel", "Text");
                _winTransDia.ControllerNavigationTransferDialog.ViewAttachments.lbOversize.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#a71d23");
                _winTransDia.ControllerNavigationTransferDialog.ViewAttachments.lbCurrentSize.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#a71d23");
            }
        }

        public void AcceptAttachments()
        {
            _logger.Trace("Accept attachment.");
            _winTransDia.ControllerNavigationTransferDialog.NextPage();
        }

        public void ChangeActiveStatus(AttachmentObj attachment)
        {
            // A selected item is skipped here because the loop below flips every selected item.
            // Flipping it here as well would toggle it twice and leave it unchanged.
            if (attachment != null && attachment.IsSelected == false)
            {
                attachment.IsActive = !attachment.IsActive;
                // The old value is logged by negating the already toggled flag.
                _logger.Trace($"Change active status from not selected attachment {attachment.FileName} from {!attachment.IsActive} to {attachment.IsActive}.");
            }

            DeactivateSelectedListboxItemsAlso();
            DetermineTransferSize();
        }

        public void ChangeItemSelectedStatus(AttachmentObj attachment)
        {
            if (attachment != null)
            {
                attachment.IsSelected = !attachment.IsSelected;
                _logger.Trace($"Change item selected status from attachment {attachment.FileName} from {!attachment.IsSelected} to {attachment.IsSelected}.");
            }
        }

        private void DeactivateSelectedListboxItemsAlso()
        {
            foreach (AttachmentObj attachment in _winTransDia.DynamicDataModelTransferDialog.Attachments)
            {
                if (attachment.IsSelected)
                {
                    // Each selected item is flipped, not forced off, so selected items of mixed
                    // state swap states.
                    attachment.IsActive = !attachment.IsActive;
                    _logger.Trace($"Change active status from selected attachment {attachment.FileName} from {!attachment.IsActive} to {attachment.IsActive}.");
                }
            }
        }

        public void DetermineTransferSize()
        {
            bool attachExists = false;
            double transferSize = 0;

            // With no attachments the forced-encryption flag keeps its previous value and a size
            // of 0 is passed on.
            if (_winTransDia.DynamicDataModelTransferDialog.Attachments.Count > 0)
            {
                foreach (AttachmentObj attObj in _winTransDia.DynamicDataModelTransferDialog.Attachments)
                {
                    if (attObj.IsActive)
                    {
                        // FileSize is divided by 1024 twice, e.g. 3,145,728 becomes 3.0.
                        transferSize = transferSize + (attObj.FileSize / 1024d / 1024d);
                        attachExists = true;
                    }
                }
                // When no attachment stays active, the encrypted message is forced on.
                if (attachExists == false)
                {
                    _dynDaModel.EncyptedMsgForced = true;
                }
                else
                {
                    _dynDaModel.EncyptedMsgForced = false;
                }
            }
            _logger.Debug($"Determine transfer size from attachments. Result: {transferSize}");
            _winTransDia.ControllerViewAttachments.CalculateFileDeletion(transferSize);
        }
    }
}
