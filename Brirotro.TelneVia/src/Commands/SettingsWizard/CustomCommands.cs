using System.Windows;
using System.Windows.Input;
using Brirotro.TelneVia.Controllers.SettingsWizard;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Windows;
using Window = System.Windows.Window;

namespace Brirotro.TelneVia.Commands.SettingsWizard
{       
    class CustomCommands
    {
        #region ########## DEKLARATIONS ##########
        private static WindowConfigurationWizard _winConfWiz;

        // Create Commands

        private static readonly RoutedUICommand _next = new RoutedUICommand("Go To Next", "NextCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _cancel = new RoutedUICommand("Cancel Dialog", "CancelCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _previous = new RoutedUICommand("Go To Previous", "PreviousCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _ok = new RoutedUICommand("OK", "OkCommand", typeof(CustomCommands));

        #endregion

        #region ########## COMMAND OK ##########

        /// <summary>
        /// Get the command property
        /// </summary>
        public static RoutedCommand OkCommand
        {
            get
            {
                return _ok;
            }
        }

        /// <summary>
        /// Ok Button action to close.
        /// </summary>
        /// <param name="sender">Control that comes from</param>
        /// <param name="e">The custom event args</param>
        public static void ExecuteOkCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var wizardWindow = (WindowConfigurationWizard)Window.GetWindow(sender as Window);
            var workingAccountObj = ControllerSettingsWizard.WriteSettingsToPersitentModel(wizardWindow.emailAddress, wizardWindow.urlInput.tbUrlInput.Text, wizardWindow.tbFirstName.Text, wizardWindow.tbLastName.Text, wizardWindow.tbTelNo.Text, (wizardWindow.DataContext as AccountSettingsObj).ResponsibleOutlookAccountSMTP);

            // Since the Opening of Email sets the Active Useraccount to NULL we have to activate it again with the Object that we have saved before closing the window.
            PersistentDataModelUserSettings.Instance.ActiveUserAccount = workingAccountObj;

            // Sync Gobal and Account Proxy Type.
            PersistentDataModelUserSettings.Instance.GlobalUserSettings.ProxyType = PersistentDataModelUserSettings.Instance.GlobalUserSettings.CurrentProxyType;

            // Has to be done last, because write in User Conf resets the model
            // to prevent loading the settings from path while executing the command since window does not exist anymore
            ControllerSettingsWizard.Close(wizardWindow);
        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">Control that comes from</param>
        /// <param name="e">The custom event args</param>
        public static void CanExecuteOkCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            var wizardWindow = (WindowConfigurationWizard)Window.GetWindow(sender as Window);
            e.CanExecute = DynamicDataModelSystemState.Instance.ServerAvailability && wizardWindow.tbFirstName.Text.Length > 0 && wizardWindow.tbLastName.Text.Length > 0 && wizardWindow.tbTelNo.Text.Length > 0;
        }

        #endregion

        #region ########## COMMAND PREVIOUS ##########

        /// <summary>
        /// Get the command property
        /// </summary>
        public static RoutedCommand PreviousCommand
        {
            get
            {
                return _previous;
            }
        }

        /// <summary>
        /// Goes to the previous window being called from the sender control
        /// </summary>
        /// <param name="sender">The control which called</param>
        /// <param name="e">The custom executed event args</param>
        public static void ExecutePreviousCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var wizardWindow = (WindowConfigurationWizard)Window.GetWindow(sender as Window);
            ControllerSettingsWizard.PreviousTab(wizardWindow.tcWizardContent);
        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args to check if the command could be executed</param>
        public static void CanExecutePreviousCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        #endregion

        #region ########## COMMAND CANCEL ##########

        /// <summary>
        /// Get the command property
        /// </summary>
        public static RoutedUICommand CancelCommand
        {
            get
            {
                return _cancel;
            }
        }

        /// <summary>
        /// Handles the cancel for the window
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args</param>
        public static void ExecuteCancelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ControllerSettingsWizard.Cancel((WindowConfigurationWizard)Window.GetWindow(sender as Window));
        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args to check if the command could be executed</param>
        public static void CanExecuteCancelCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion

        #region ########## COMMAND NEXT ##########

        /// <summary>
        /// Get the command property
        /// </summary>
        public static RoutedCommand NextCommand
        {
            get
            {
                return _next;
            }
        }

        /// <summary>
        /// Goes to the net window being called from the sender control
        /// </summary>
        /// <param name="sender">The control which called</param>
        /// <param name="e">The custom executed event args</param>
        public static void ExecuteNextCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var wizardWindow = (WindowConfigurationWizard)Window.GetWindow(sender as Window);

            // Change to next Step.
            ControllerSettingsWizard.NextTab(wizardWindow.tcWizardContent);
        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args to check if the command could be executed</param>
        public static void CanExecuteNextCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender != null)
            {
                _winConfWiz = (WindowConfigurationWizard)Window.GetWindow(sender as Window);

                e.CanExecute =
                    (DynamicDataModelSystemState.Instance.ServerAvailability || _winConfWiz.tcWizardContent.SelectedIndex == 0);
            }
        }
        #endregion
    }
}
