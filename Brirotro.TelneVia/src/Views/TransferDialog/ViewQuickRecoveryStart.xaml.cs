/*
 * Handles the button in the quick-recovery start pane of the transfer dialog. It opens a modal
 * quick-recovery window over the enclosing transfer dialog and turns that window's result into a
 * recovery-required flag. The flag is written into the dialog's policy rule and the attachment
 * manager, and then password option visibility is refreshed in the enclosing transfer settings
 * view. Any exception goes to the shared exception handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Windows;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.ViewModels;

namespace Brirotro.TelneVia.Views.TransferDialog
{
    /// <summary>
    /// Interaction logic for ViewQuickRecoveryStart.xaml
    /// </summary>
    public partial class ViewQuickRecoveryStart : UserControl
    {
        public ViewQuickRecoveryStart()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                WindowTransferDialog windowTransferDialog =
                    this.FindVisualParent<WindowTransferDialog>();

                // The transfer dialog owns the window, so it stays above that dialog while modal;
                // it gets the account settings and current recovery information from the dialog's
                // sequence object.
                WindowQuickRecovery windowQuickRecovery =
                    new WindowQuickRecovery(windowTransferDialog.CryptTransSeqObj.AccSettingsObj, windowTransferDialog.CryptTransSeqObj.RecoveryInformation, true)
                    {
                        Owner = windowTransferDialog
                    };

                // The result is inverted with the lifted nullable operator: true gives false (no
                // recovery required), false gives true, and null stays null.
                bool? recoveryRequired = !windowQuickRecovery.ShowDialog();

                ViewTransferSettings viewTransferSettings = this.FindVisualParent<ViewTransferSettings>();
                DynamicDataModelTransferDialog dynamicDataModelTransferDialog = windowTransferDialog.DynamicDataModelTransferDialog;

                // The result is applied only when it has a value and the quick setting was not
                // reset inside the window; otherwise recovery and quick verification are both
                // turned off.
                if (recoveryRequired.HasValue && !((WindowQuickRecoveryViewModel)windowQuickRecovery.DataContext).QuickWasReset)
                {
                    dynamicDataModelTransferDialog.PolicyRuleDto.RecoveryRequired = recoveryRequired.Value;
                    windowTransferDialog.CryptTransSeqObj.WpfSubpaneHost.DynamicModelAttachmentManager.RecoveryRequired = recoveryRequired.Value;
                }
                else
                {
                    dynamicDataModelTransferDialog.PolicyRuleDto.RecoveryRequired = false;
                    dynamicDataModelTransferDialog.PolicyRuleDto.IsVerificationQuickEnabled = false;
                    // Passes the policy rule, with both flags cleared, back to the sequence
                    // object.
                    windowTransferDialog.CryptTransSeqObj.SetUserQuickConnectionState(dynamicDataModelTransferDialog.PolicyRuleDto);
                    windowTransferDialog.CryptTransSeqObj.WpfSubpaneHost.DynamicModelAttachmentManager.RecoveryRequired = false;
                }

                // Runs after either branch, so the settings view reflects the new flags.
                ControllerViewTransferSettingsStatic.ProcessPasswordOptionVisibility(windowTransferDialog.DynamicDataModelTransferDialog, viewTransferSettings);
            }
            catch (Exception exception)
            {
                ControllerExceptionsStatic.ProcessException(exception);
            }
        }
    }
}
