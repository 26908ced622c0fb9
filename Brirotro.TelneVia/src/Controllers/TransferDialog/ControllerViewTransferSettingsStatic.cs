using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cryptshare.API;
using NLog;
using Brirotro.TelneVia.Controllers.PasswordInput;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Views.TransferDialog;
using Brirotro.TelneVia.Windows;

namespace Brirotro.TelneVia.Controllers.TransferDialog
{
    /// <summary>
    /// Sets the options of the transfer settings page from the policy of the server.
    /// </summary>
    internal static class ControllerViewTransferSettingsStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Fills the transfer settings page once the policy is known: retention period, recipient language, the options
        /// of the transfer, QUICK, SMS and the password option used last.
        /// </summary>
        /// <param name="winTransDia">The transfer dialog.</param>
        /// <param name="viewTransSettings">Its transfer settings page.</param>
        public static void InitializeTransferSettings(WindowTransferDialog winTransDia, ViewTransferSettings viewTransSettings)
        {
            log.Debug("Initializing the transfer settings by the policy...");
            DynamicDataModelTransferDialog model = winTransDia.DynamicDataModelTransferDialog;
            var policy = model.PolicyRuleDto;
            AccountSettingsObj accSettingsObj = winTransDia.CryptTransSeqObj.AccSettingsObj;

            viewTransSettings.dpRetentionPeriod.DisplayDateStart = DateTime.Today;
            viewTransSettings.dpRetentionPeriod.DisplayDateEnd = DateTime.Today.AddDays(policy.StorageDuration);
            viewTransSettings.dpRetentionPeriod.SelectedDate = DateTime.Today.AddDays(policy.StorageDuration);
            SetOption(viewTransSettings.dpRetentionPeriod, policy.StorageDurationChangeable, policy.StorageDurationVisible);

            viewTransSettings.cbRecipientLanguage.ItemsSource = accSettingsObj.ServerLanguagePacks;
            viewTransSettings.cbRecipientLanguage.SelectedValue = DynamicDataModelSettings.Instance.GetDictValue<string>(accSettingsObj.EMailAddress, "recipientLanguagePreset");
            if (viewTransSettings.cbRecipientLanguage.SelectedIndex < 0)
            {
                viewTransSettings.cbRecipientLanguage.SelectedIndex = 0;
            }
            SetOption(viewTransSettings.cbRecipientLanguage, policy.RecipientLanguageChangeable, policy.RecipientLanguageVisible);

            viewTransSettings.cbEncryptMessage.Visibility = policy.AllowConfidentialMessageVisible ? Visibility.Visible : Visibility.Collapsed;
            ProcessEncryptMessageOption(model, viewTransSettings);
            SetOption(viewTransSettings.cbEncryptSubject, policy.EncryptedSubject, policy.EncryptedSubjectChangeable, policy.EncryptedSubjectVisible);
            SetOption(viewTransSettings.cbNotifyAboutDownload, policy.DownloadNotification, policy.DownloadNotificationChangeable, policy.DownloadNotificationVisible);
            SetOption(viewTransSettings.cbShowAttachmentNames, policy.ShowFilenames, policy.ShowFilenamesChangeable, policy.ShowFilenamesVisible);
            SetOption(viewTransSettings.cbShowZipContent, policy.ShowZipContent, policy.ShowZipContentChangeable, policy.ShowZipContentVisible);

            viewTransSettings.tbQuickActivated.IsChecked = policy.QuickMode != 0;
            viewTransSettings.tbQuickActivated.IsEnabled = policy.QuickModeChangeable;
            viewTransSettings.spQuickTbRow.Visibility = policy.QuickMode != 0 || policy.QuickModeChangeable ? Visibility.Visible : Visibility.Collapsed;

            bool smsFeature = PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ActivateSmsGatewayFeature;
            SetOption(viewTransSettings.viewPasswordInput.cbUseSmsGatewayGeneratedPassword, policy.UseSmsGateway, policy.UseSmsGatewayChangeable, smsFeature && policy.UseSmsGatewayVisible);

            // The SMS numbers follow the settings when the SMS feature is on, otherwise the transfer starts here.
            viewTransSettings.btnNext.Visibility = smsFeature ? Visibility.Visible : Visibility.Collapsed;
            viewTransSettings.btnStartTransfer.Visibility = smsFeature ? Visibility.Collapsed : Visibility.Visible;

            switch (PersistentDataModelUserSettings.Instance.LastTransferSettings.PasswordOption)
            {
                case PasswordOptions.Own:
                    viewTransSettings.rbOwnPw.IsChecked = true;
                    break;
                case PasswordOptions.SendWithoutPassword:
                    viewTransSettings.rbNoPw.IsChecked = true;
                    break;
                default:
                    viewTransSettings.rbGenPw.IsChecked = true;
                    break;
            }
            ControllerPasswordInputStatic.RequestPasswordFromServer(viewTransSettings, winTransDia);
            ProcessPasswordOptionVisibility(model, viewTransSettings);
        }

        /// <summary>
        /// Shows the password options the policy allows, hides them for a transfer to QUICK-connected recipients only,
        /// shows the QUICK recovery when QUICK needs it, and keeps one shown option selected.
        /// </summary>
        /// <param name="dynamicDataModelTransferDialog">The model of the transfer dialog.</param>
        /// <param name="viewTransferSettings">The transfer settings page.</param>
        public static void ProcessPasswordOptionVisibility(DynamicDataModelTransferDialog dynamicDataModelTransferDialog, ViewTransferSettings viewTransferSettings)
        {
            log.Debug("Processing the visibility of the password options...");
            var policy = dynamicDataModelTransferDialog.PolicyRuleDto;
            bool quickActivated = viewTransferSettings.tbQuickActivated.IsChecked == true;
            bool pureQuick = quickActivated
                && !policy.RecoveryRequired
                && dynamicDataModelTransferDialog.QuickConnectionUserStates?.Count > 0
                && dynamicDataModelTransferDialog.QuickConnectionUserStates.All(x => x.Value == QuickConnectionState.Established);

            ICollection<PasswordMode> modes = policy.AllowedStandardPasswordModes ?? new List<PasswordMode>();
            bool showModes = policy.PasswordModeVisible && !pureQuick;
            viewTransferSettings.rbGenPw.Visibility = showModes && modes.Contains(PasswordMode.Generated) ? Visibility.Visible : Visibility.Collapsed;
            viewTransferSettings.rbOwnPw.Visibility = showModes && modes.Contains(PasswordMode.Manual) ? Visibility.Visible : Visibility.Collapsed;
            viewTransferSettings.rbNoPw.Visibility = showModes && modes.Contains(PasswordMode.None) ? Visibility.Visible : Visibility.Collapsed;
            viewTransferSettings.viewQuickRecoveryStart.Visibility = quickActivated && policy.RecoveryRequired ? Visibility.Visible : Visibility.Collapsed;

            // A transfer to QUICK-connected recipients only is sent with a generated password.
            var options = new List<RadioButton> { viewTransferSettings.rbGenPw, viewTransferSettings.rbOwnPw, viewTransferSettings.rbNoPw };
            RadioButton selected = pureQuick
                ? viewTransferSettings.rbGenPw
                : options.FirstOrDefault(x => x.IsChecked == true && x.Visibility == Visibility.Visible)
                  ?? options.FirstOrDefault(x => x.Visibility == Visibility.Visible)
                  ?? options.FirstOrDefault(x => x.IsChecked == true);
            if (selected != null)
            {
                selected.IsChecked = true;
                ControllerPasswordInputStatic.SetSelectionForLastSelectedUserSettings(selected.Name);
                ControllerPasswordInputStatic.SetInputVisibilities(viewTransferSettings, selected.Name);
            }
        }

        /// <summary>
        /// The confidential message is forced by the policy, and when no attachment is sent.
        /// </summary>
        internal static void ProcessEncryptMessageOption(DynamicDataModelTransferDialog dynamicDataModelTransferDialog, ViewTransferSettings viewTransferSettings)
        {
            var policy = dynamicDataModelTransferDialog.PolicyRuleDto;
            if (policy == null)
            {
                return;
            }

            bool forced = policy.ForceConfidentialMessage || dynamicDataModelTransferDialog.EncyptedMsgForced || dynamicDataModelTransferDialog.Attachments.Count <= 0;
            if (forced)
            {
                viewTransferSettings.cbEncryptMessage.IsChecked = true;
            }
            viewTransferSettings.cbEncryptMessage.IsEnabled = policy.AllowConfidentialMessage && !forced;
        }

        private static void SetOption(CheckBox checkBox, bool isChecked, bool changeable, bool visible)
        {
            checkBox.IsChecked = isChecked;
            SetOption(checkBox, changeable, visible);
        }

        private static void SetOption(Control control, bool changeable, bool visible)
        {
            control.IsEnabled = changeable;
            control.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
