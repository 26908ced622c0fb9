#region using-directives
using Brirotro.TelneVia.Commands.SettingsWizard;
using Brirotro.TelneVia.Controllers.SettingsWizard;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.Views.AttachmentManager;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

#endregion

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowConfigurationWizard.xaml
    /// </summary>
    public partial class WindowConfigurationWizard : Window
    {
        #region properties

        /// <summary>
        /// Gets the forms collection item.
        /// </summary>
        public AddinExpress.OL.ADXOlFormsCollectionItem FormsCollection { get; }

        /// <summary>
        /// Gets the current form.
        /// </summary>
        public InspectorSubpaneHost Form { get; }

        /// <summary>
        /// Gets the email address.
        /// </summary>
        public string emailAddress { get; }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowConfigurationWizard"/> class.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <param name="accSetObj">The account settings object.</param>
        /// <param name="formsColl">The forms collectoon.</param>
        /// <param name="currForm">The current form.</param>
        public WindowConfigurationWizard(string email, AccountSettingsObj accSetObj = null, AddinExpress.OL.ADXOlFormsCollectionItem formsColl = null, InspectorSubpaneHost currForm = null)
        {
            this.InitializeComponent();
            // accSetObj may be null here; the Loaded handler replaces a null DataContext with a
            // new AccountSettingsObj.
            this.DataContext = accSetObj;
            this.Title = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("WizardWinHeader", "Text");
            this.Icon = new Resources.CryptshareResourceManager().CryptShareWindowIcon;
            this.emailAddress = email;
            this.FormsCollection = formsColl;
            // Form may stay null; the closing handler checks for that before touching the
            // attachment manager.
            this.Form = currForm;
            ThemeChanger.Instance.ChangeTheme(this);      
        }

        #endregion

        #region events

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this != null)
            {
                WindowConfigurationWizard.BindCommands(this);
            }

            // Ensures the steps below always work on an AccountSettingsObj, even when the
            // constructor received none.
            if (this.DataContext == null)
            {
                this.DataContext = new AccountSettingsObj();
            }

            // On hosts other than Outlook 2007, empty or null name and phone fields are set to "*"
            // before the credentials request; values already present are kept.
            if (!AddinModule.CurrentInstance._isOutlook2007)
            {
                var accSetObj = this.DataContext as AccountSettingsObj;
                if (string.IsNullOrEmpty(accSetObj.FirstName))
                {
                    accSetObj.FirstName = "*";
                }
                if (string.IsNullOrEmpty(accSetObj.LastName))
                {
                    accSetObj.LastName = "*";
                }
                if (string.IsNullOrEmpty(accSetObj.SenderPhone))
                {
                    accSetObj.SenderPhone = "*";
                }

                // The request receives the settings object with these placeholders already
                // applied, and this window.
                ControllerSettingsWizard.RequestCredentialsFromExchangeServer(accSetObj, this);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Binds the commands.
        /// </summary>
        /// <param name="userControl">The user control.</param>
        public static void BindCommands(Window userControl)
        {
            // Each command gets its execute and can-execute handlers from CustomCommands, so
            // enabling and running Cancel, Next, Previous and Ok is decided there.
            userControl.CommandBindings.Add(new CommandBinding(
                CustomCommands.CancelCommand,
                CustomCommands.ExecuteCancelCommand,
                CustomCommands.CanExecuteCancelCommand));

            userControl.CommandBindings.Add(new CommandBinding(
                CustomCommands.NextCommand,
                CustomCommands.ExecuteNextCommand,
                CustomCommands.CanExecuteNextCommand));

            userControl.CommandBindings.Add(new CommandBinding(
                CustomCommands.PreviousCommand,
                CustomCommands.ExecutePreviousCommand,
                CustomCommands.CanExecutePreviousCommand));

            userControl.CommandBindings.Add(new CommandBinding(
                CustomCommands.OkCommand,
                CustomCommands.ExecuteOkCommand,
                CustomCommands.CanExecuteOkCommand));
        }

        /// <summary>
        /// Handles the OnClosing event of the <see cref="WindowConfigurationWizard" /> class.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CancelEventArgs" /> instance containing the event data.</param>
        private void WindowConfigurationWizard_OnClosing(object sender, CancelEventArgs e)
        {
            // A true DialogResult means the wizard was confirmed, so nothing is undone. If no
            // attachment manager is reachable through Form, there is nothing to deactivate.
            if ((this.DialogResult.HasValue && this.DialogResult.Value) || this.Form?.WPFSubPaneHost?.DynamicModelAttachmentManager == null)
            {
                return;
            }

            // Any other close, such as cancel or the title bar, closes the attachment manager and
            // deactivates it, but only when it is active.
            if (this.Form.WPFSubPaneHost.DynamicModelAttachmentManager.IsCryptshareActive)
            {
                this.Form.CloseAttachmentManagerAndDeactivateCryptshare();
            }
        }

        #endregion
    }
}
