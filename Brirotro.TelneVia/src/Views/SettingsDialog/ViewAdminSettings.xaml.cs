/*
 * Code-behind for the admin settings view, working against the shared DynamicDataModelSettings
 * singleton. The constructor binds each SettingEntry child to that model. RefreshSettingsInView
 * starts an asynchronous server-settings load for the active user account. Its callback stores a
 * Clone of the bound settings object and recomputes the group-header flags. The group flags are
 * derived from whether the individual setting controls are currently visible, and they are
 * recomputed both on Loaded and after each server load.
 */
using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;

namespace Brirotro.TelneVia.Views.SettingsDialog
{
    public partial class ViewAdminSettings
    {
        /// <summary>
        /// Null until LoadServerSettingsCallback has run; afterwards holds the object returned by
        /// Clone at that moment, not the live SettingsBindObj instance.
        /// </summary>
        public SettingsBindObj SettingsOrigObject { get; private set; }
        /// <summary>
        /// Serializes SetSettingsGroupHeaderVisibilities, which is reached from both the Loaded
        /// handler and the server-load callback.
        /// </summary>
        private readonly object _setSettingsGroupHeaderVisibilitiesLock = new object();

        public ViewAdminSettings()
        {
            InitializeComponent();

            //Bind the whole structure of settings
            DataContext = DynamicDataModelSettings.Instance;
            
            //Iterate through all settings
            foreach (var element in spSettingsList.Children)
            {
                // Only SettingEntry children get an explicit DataContext and SetBindings call;
                // DataContext is assigned first so the bindings created by SetBindings resolve
                // against the settings model.
                if (element is SettingEntry child)
                {
                    child.DataContext = DynamicDataModelSettings.Instance;
                    child.SetBindings();
                }
            }
        }

        public void RefreshSettingsInView()
        {
            var activeUserAccount = PersistentDataModelUserSettings.Instance.ActiveUserAccount;
            // The callback is passed to the controller; when and on which thread it runs is
            // decided there.
            ControllerSettingsStatic.LoadServerSettingsAsync(activeUserAccount, LoadServerSettingsCallback);
        }

        public void LoadServerSettingsCallback(bool result)
        {
            // The result flag is not consulted, so the snapshot is taken and the headers are
            // recomputed whether or not the load succeeded.
            SettingsOrigObject = (SettingsBindObj)DynamicDataModelSettings.Instance.SettingsBindObj.Clone();
            
            //Checks which settings groups should be shown or hidden
            SetSettingsGroupHeaderVisibilities();
        }

        public void SetSettingsGroupHeaderVisibilities()
        {
            //Avoid threading issues by using a lock (BT#4706)
            lock (_setSettingsGroupHeaderVisibilitiesLock)
            {
                // A group flag is true when at least one of its controls is visible. For example,
                // if uiLanguagePreset is hidden but recipientLanguagePreset is visible, the
                // language group is still shown. WPF IsVisible is also false while a control is
                // not yet rendered or an ancestor is hidden.
                if (uiLanguagePreset.IsVisible || recipientLanguagePreset.IsVisible)
                {
                    DynamicDataModelSettings.Instance.LanguageSettingsVisibilityGrp = true;
                }
                else
                {
                    DynamicDataModelSettings.Instance.LanguageSettingsVisibilityGrp = false;
                }
            
                if (storePasswords.IsVisible)
                {
                    DynamicDataModelSettings.Instance.PasswordSettingsVisibilityGrp = true;
                }
                else
                {
                    DynamicDataModelSettings.Instance.PasswordSettingsVisibilityGrp = false;
                }
            
                if (showTermsOfUse.IsVisible)
                {
                    DynamicDataModelSettings.Instance.TermsSettingsVisibilityGrp = true;
                }
                else
                {
                    DynamicDataModelSettings.Instance.TermsSettingsVisibilityGrp = false;
                }
            
                if (automaticVerificationTimespan.IsVisible)
                {
                    DynamicDataModelSettings.Instance.VerificationSettingsVisibilityGrp = true;
                }
                else
                {
                    DynamicDataModelSettings.Instance.VerificationSettingsVisibilityGrp = false;
                }
            
                if (uploadHistoryGracePeriod.IsVisible)
                {
                    DynamicDataModelSettings.Instance.TransferSettingsVisibilityGrp = true;
                }
                else
                {
                    DynamicDataModelSettings.Instance.TransferSettingsVisibilityGrp = false;
                }
            
                // The attachments group depends on six controls and is hidden only when all six
                // report IsVisible false.
                if (showPaperclipHint.IsVisible || keepOutgoingAttachmentSizeMax.IsVisible || keepIncomingAttachmentSizeMax.IsVisible || keepOutgoingAttachmentSizePrompt.IsVisible || keepIncomingAttachmentSizePrompt.IsVisible || forceCryptshareAttachmentSizeMin.IsVisible)
                {
                    DynamicDataModelSettings.Instance.AttachmentsSettingsVisibilityGrp = true;
                }
                else
                {
                    DynamicDataModelSettings.Instance.AttachmentsSettingsVisibilityGrp = false;
                }
            
                if (logLevel.IsVisible)
                {
                    DynamicDataModelSettings.Instance.LogSettingsVisibilityGrp = true;
                }
                else
                {
                    DynamicDataModelSettings.Instance.LogSettingsVisibilityGrp = false;
                }
            }
        }

        /// <summary>
        /// Re-evaluated here because before the control is loaded, IsVisible is false for every
        /// setting and all groups would be hidden.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetSettingsGroupHeaderVisibilities();
        }
    }
}
