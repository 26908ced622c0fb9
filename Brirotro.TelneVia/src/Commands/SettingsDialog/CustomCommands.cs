using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.SettingsDialog;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Windows;
using ComboBox = System.Windows.Controls.ComboBox;
using Window = System.Windows.Window;

namespace Brirotro.TelneVia.Commands.SettingsDialog
{
    class CustomCommands
    {
        #region ########## DEKLARATIONS ##########

        private static Logger log = LogManager.GetCurrentClassLogger();

        // Create Commands

        private static readonly RoutedUICommand _changeUserAccountSelection = new RoutedUICommand("Chenge User Account Selection", "ChangeUserAccountSelectionCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _saveData = new RoutedUICommand("Save Data", "SaveDataCommand", typeof(CustomCommands));

        #endregion

        #region ########## CHANGE USER ACCOUNT SELECT ##########

        /// <summary>
        /// Get the command property
        /// </summary>
        public static RoutedCommand ChangeUserAccountSelectionCommand
        {
            get
            {
                return _changeUserAccountSelection;
            }
        }

        /// <summary>
        /// Action Command for Selection a different account.
        /// </summary>
        /// <param name="sender">The control which called the action</param>
        /// <param name="e">The custom event args</param>
        public static void ExecuteChangeUserAccountSelectionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (sender != null && ((ComboBox) sender).SelectedValue != null)
                {
                    var settingsWindow = (WindowSettings)Window.GetWindow(sender as Control);

                    // Sets the account that is currently configured and displayed to the dynmaicModelObj so we can use it as a Storage to configure other settings for. 
                    ControllerSettingsDialog.SetCurrentAccountModel((((ComboBox) sender).SelectedValue as AccountListObj).AccountEmail);

                    // URL Txt handling
                    settingsWindow.urlInput.tbUrlInput.TextChanged -= settingsWindow.urlInput.tbUrlInput_TextChanged;
                    if (((ComboBox) sender).SelectedValue != null)
                    {
                        if (settingsWindow.WriteCompareObject)
                        {
                            settingsWindow.ActiveUserAccount =
                                (AccountSettingsObj) PersistentDataModelUserSettings.Instance.ActiveUserAccount.Clone();
                            settingsWindow.WriteCompareObject = false;
                        }

                        settingsWindow.viewAdminSettings.RefreshSettingsInView();

                        settingsWindow.urlInput.tbUrlInput.TextChanged += settingsWindow.urlInput.tbUrlInput_TextChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to process changeing the user account!");
            }
        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args to check if the command could be executed</param>
        public static void CanExecuteChangeUserAccountSelectionCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;

        }
        #endregion

        #region ########## SAVE DATA ##########

        /// <summary>
        /// Get the command property
        /// </summary>
        public static RoutedCommand SaveDataCommand
        {
            get
            {
                return _saveData;
            }
        }

        /// <summary>
        /// Action Command to save a different account set.
        /// </summary>
        /// <param name="sender">The control which called the action</param>
        /// <param name="e">The custom event args</param>
        public static void ExecuteSaveDataCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var settingsWindow = (WindowSettings)Window.GetWindow(sender as Control);

            // 1.) Bind Checkbox again to the Model
            ControllerSettingsStatic.SaveBindObject(PersistentDataModelUserSettings.Instance.ActiveUserAccount.EMailAddress);
            PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyType = PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType;
            
            // 2.) Assign Dialog UI to model
            ControllerSettingsDialog.SaveCurrentAccountObjectToPersistentDataModel(PersistentDataModelUserSettings.Instance.ActiveUserAccount);
        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args to check if the command could be executed</param>
        public static void CanExecuteSaveDataCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        #endregion

    }
}
