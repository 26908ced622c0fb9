/*
 * Opens the transfer dialog for the mail shown in an Outlook inspector. The mail is saved first
 * and its recipients are resolved. If there is at least one TO, CC or BCC recipient, a
 * WindowTransferDialog is created, added to DynamicModelInspectorAssignement's list, centred over
 * the inspector, started on its requirements request and shown topmost. The attachments passed on
 * come from the subpane host's attachment manager model, not from the mail item. Errors are logged
 * rather than thrown, and the COM mail item is released on every path that obtained it, including
 * the early return.
 */
namespace Brirotro.TelneVia.Controllers.TransferDialog
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Input;
    using NLog;
    using Brirotro.TelneVia.Custom.Helpers;
    using Brirotro.TelneVia.Models.Main.DataObjects;
    using Brirotro.TelneVia.Models.TransferDialog;
    using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
    using Brirotro.TelneVia.Views.AttachmentManager;
    using Brirotro.TelneVia.Windows;

    /// <summary>
    /// Contains static methods that directly concern the transfer dialog, like showing it.
    /// </summary>
    internal static class ControllerTransferDialogStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        public static void ShowTransferDialog(Microsoft.Office.Interop.Outlook.Inspector inspector, InspectorSubpaneHost form, AccountSettingsObj accSettingsObj)
        {
            // Declared outside the try so the finally block can release it even when a later step
            // throws.
            Microsoft.Office.Interop.Outlook.MailItem currentMailItem = null;
            try
            {
                log.Info("Showning transfer dialog...");
                // Any current item that is not a mail item falls through without a dialog and
                // without a message.
                if (inspector.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem)
                {
                    currentMailItem = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;

                    // save mail before showing transfer dialog
                    try
                    {
                        log.Trace("Save current email item...");
                        // The save runs before the recipients are resolved. If it fails, the error
                        // is only logged and the flow goes on with whatever recipients resolve
                        // from the item as it is.
                        currentMailItem.Save();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "Failed to save Outlook mail item! This may have an effect of the listed recipients.");
                    }

                    var recipientsObj = ResolveAddressHelper.ResolveRecipients(currentMailItem);

                    // The dialog opens only if at least one of the three lists is non-empty; one
                    // recipient in any of them is enough. Otherwise a localized warning is shown
                    // and the method returns, and the finally block still releases the mail item.
                    if (recipientsObj.RecipientsTO.Count <= 0
                        && recipientsObj.RecipientsCC.Count <= 0
                        && recipientsObj.RecipientsBCC.Count <= 0)
                    {
                        log.Warn("The mail does not contain a recipient. Please add at least one recipient.");
                        MessageBox.Show(Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("NoRecipientsMsgBox", "Text"), Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"));
                        return;
                    }

                    log.Debug("Derive attachments form DynamicModelAttachmentManager.");
                    System.Collections.ObjectModel.ObservableCollection<AttachmentObj> attachments = form.WPFSubPaneHost.DynamicModelAttachmentManager.Attachments;

                    // Clears any application-wide cursor override so the normal cursor shows while
                    // the dialog is open.
                    Mouse.OverrideCursor = null;

                    log.Debug("Creating new WindowCloseDialog object ...");
                    WindowTransferDialog windowTransferDialog = new WindowTransferDialog(inspector, form);

                    log.Trace("Assigning WindowTransferDialog to DynamicModelInspectorAssignement ...");
                    // The window is added to the shared list before it is shown, so the list
                    // already holds it while its requirements are being loaded.
                    DynamicModelInspectorAssignement.Instance.TransferDialogList.Add(windowTransferDialog);

                    log.Trace("Calculating Transfer-Dialog position ...");
                    // Centres the dialog over the inspector and then scales by the DPI factor.
                    // Example: inspector Left 100, Width 800 and dialog Width 400 give 100 + 400 -
                    // 200 = 300; with a factor of 1.25 that becomes 375. Top is computed the same
                    // way from the heights.
                    windowTransferDialog.Left = (((inspector.Left + (inspector.Width / 2)) - (windowTransferDialog.Width / 2)) * UIHelper.CalculateDpiScaleFactor());
                    windowTransferDialog.Top = (((inspector.Top + (inspector.Height / 2)) - (windowTransferDialog.Height / 2)) * UIHelper.CalculateDpiScaleFactor());

                    log.Debug("Initiating CryptshareTransferSequenceObj ...");
                    // Request the essential transfer infomration from the API to fill the list boxes and other elements of the WindowTransferDialog
                    windowTransferDialog.CryptshareTransferRequirementsAsync(accSettingsObj, recipientsObj, attachments);

                    // set language placeholder texts
                    windowTransferDialog.cpBar.lbState.Content = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("TransDiaPleaseWaitMsg", "Text");
                    windowTransferDialog.cpBar.lbState2.Content = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("TransDiaPreparingMsg", "Text");

                    log.Trace("Showing WindowTransferDialog ...");
                    // Topmost keeps the dialog above the inspector window it was centred on.
                    windowTransferDialog.Topmost = true;
                    windowTransferDialog.Show();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to show transfer dialog!");
            }
            finally
            {
                // release object as required
                if (currentMailItem != null)
                {
                    // Runs after success, after the no-recipient return and after exceptions, so
                    // the reference taken from inspector.CurrentItem is released in each of these
                    // cases.
                    Marshal.ReleaseComObject(currentMailItem);
                }
            }
        }
    }
}
