using NLog;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Utils;
using Brirotro.TelneVia.Views.TransferDialog;
using Brirotro.TelneVia.Windows;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brirotro.TelneVia.Controllers.PasswordInput
{
    static class ControllerPasswordInputStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sets the selection for last selected user settings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public static void SetSelectionForLastSelectedUserSettings(string sender)
        {
            log.Debug("Storing most recently used password option...");
            switch (sender)
            {
                case "rbNoPw":
                    PersistentDataModelUserSettings.Instance.LastTransferSettings.PasswordOption = PasswordOptions.SendWithoutPassword;
                    break;
                case "rbOwnPw":
                    PersistentDataModelUserSettings.Instance.LastTransferSettings.PasswordOption = PasswordOptions.Own;
                    break;
                case "rbGenPw":
                    PersistentDataModelUserSettings.Instance.LastTransferSettings.PasswordOption = PasswordOptions.Generated;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the input visibilities.
        /// </summary>
        /// <param name="viewTransSettings">The view trans settings.</param>
        /// <param name="sender">The sender.</param>
        public static void SetInputVisibilities(ViewTransferSettings viewTransSettings, string sender)
        {
            log.Debug("Updating password input visibilities...");
            viewTransSettings.DynamicDataModelPasswordInput.PasswordStateNoPassword = false;
            viewTransSettings.DynamicDataModelPasswordInput.PasswordStateOwnPassword = false;
            viewTransSettings.DynamicDataModelPasswordInput.PasswordStateGeneratedPassword = false;
            
            switch (sender)
            {
                case "rbNoPw":
                    viewTransSettings.DynamicDataModelPasswordInput.PasswordStateNoPassword = true;
                    break;
                case "rbGenPw":
                    viewTransSettings.DynamicDataModelPasswordInput.PasswordStateGeneratedPassword = true;
                    break;
                case "rbOwnPw":
                    viewTransSettings.DynamicDataModelPasswordInput.PasswordStateOwnPassword = true;
                    break;
                default:
                    break;
            }

            viewTransSettings.viewPasswordInput.gridNoPassword.Visibility = VisibilityNoPasswordHint(viewTransSettings.rbNoPw, viewTransSettings.rbOwnPw, viewTransSettings.rbGenPw);
            viewTransSettings.lbSecurityHeader.Visibility = VisibilitySecurityHeader(viewTransSettings.rbNoPw, viewTransSettings.rbOwnPw, viewTransSettings.rbGenPw, viewTransSettings.spQuickTbRow);
        }

        /// <summary>
        /// Requests the password from server.
        /// </summary>
        /// <param name="viewTransSettings">The view trans settings.</param>
        /// <param name="winTransDia">The transfer dialog window.</param>
        public static void RequestPasswordFromServer(ViewTransferSettings viewTransSettings, WindowTransferDialog winTransDia)
        {
            log.Info("Requesting password from server...");
            viewTransSettings.DynamicDataModelPasswordInput.ServerGeneratedPassword = winTransDia.CryptTransSeqObj.GetServerGeneratedPassword();
        }

        /// <summary>
        /// Determines whether the 'no password' hint is shown.
        /// </summary>
        /// <param name="noPassword">The no password.</param>
        /// <param name="ownPassword">The own password.</param>
        /// <param name="generatedPassword">The generated password.</param>
        internal static Visibility VisibilityNoPasswordHint(RadioButton noPassword, RadioButton ownPassword, RadioButton generatedPassword)
        {
            try
            {
                CheckRadioButtonValidity(noPassword, "noPassword");
                CheckRadioButtonValidity(ownPassword, "ownPassword");
                CheckRadioButtonValidity(generatedPassword, "generatedPassword");

                var visElements = new System.Collections.Generic.List<RadioButton>() {
                    noPassword,
                    ownPassword,
                    generatedPassword
                }.Count(x => x.Visibility == Visibility.Visible);

                if (visElements > 1 && noPassword.IsChecked.Value)
                {
                    log.Debug("Displaying 'no password' warning");
                    return Visibility.Visible;
                }                
            }
            catch (Exception e)
            {
                log.Warn(e, "Failed to check whether no password should be shown: ");
            }

            return Visibility.Collapsed;
        }

        /// <summary>
        /// set the visibilty of the security header for the transfer settings page
        /// </summary>
        /// <param name="noPassword">The no password.</param>
        /// <param name="ownPassword">The own password.</param>
        /// <param name="generatedPassword">The generated password.</param>
        /// <param name="quickTbRow">The quick tb row.</param>
        /// <returns></returns>
        internal static Visibility VisibilitySecurityHeader(RadioButton noPassword, RadioButton ownPassword, RadioButton generatedPassword, StackPanel quickTbRow)
        {
            return noPassword.Visibility == Visibility.Visible
                || ownPassword.Visibility == Visibility.Visible
                || generatedPassword.Visibility == Visibility.Visible
                || quickTbRow.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Checks the state of a radio button
        /// 
        /// Ensures the the isChecked State is not null
        /// </summary>
        /// <param name="rb">The radio button to check.</param>
        /// <param name="name">The name.</param>
        private static void CheckRadioButtonValidity([ValidatedNotNull]this RadioButton rb, string name)
        {
            Args.AsRequired(rb, nameof(name));
            if (!rb.IsChecked.HasValue)
            {
                throw new InvalidOperationException($"The isChecked state of the {name} ToggleButton is null");
            }
        }
    }
}
