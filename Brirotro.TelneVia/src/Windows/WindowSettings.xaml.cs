#region using-directives
using Brirotro.TelneVia.Commands.SettingsDialog;
using Brirotro.TelneVia.Controllers.SettingsDialog;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Themes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
#endregion

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowSettings.xaml: the settings of the chosen account (server URL, server settings),
    /// the proxy, logging and the support e-mail.
    /// </summary>
    public partial class WindowSettings : Window
    {
        #region properties

        /// <summary>
        /// Gets or sets whether the next chosen account is kept in <see cref="ActiveUserAccount"/>.
        /// </summary>
        public bool WriteCompareObject { get; set; } = true;

        /// <summary>
        /// Gets or sets the account as it was when it was first chosen.
        /// </summary>
        public AccountSettingsObj ActiveUserAccount { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowSettings"/> class.
        /// </summary>
        public WindowSettings()
        {
            this.InitializeComponent();
            this.Title = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("SettingsWinHeader", "Text");
            this.Icon = new Resources.CryptshareResourceManager().CryptShareWindowIcon;
            this.cbAccounts.ItemsSource = PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts;
            this.BindCommands();
            ThemeChanger.Instance.ChangeTheme(this);
        }

        #endregion

        #region events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.cbAccounts.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the chosen account: the command makes it the active account and loads its server settings.
        /// </summary>
        private void CbAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CustomCommands.ChangeUserAccountSelectionCommand.Execute(null, this.cbAccounts);
            this.urlInput.DataContext = PersistentDataModelUserSettings.Instance.ActiveUserAccount;
        }

        private void BtnSupportMail_Click(object sender, RoutedEventArgs e)
        {
            ControllerSupportData.CreateSupportDataMail();
        }

        #endregion

        #region methods

        /// <summary>
        /// Binds the commands; the account command to the combo box, which its handler reads.
        /// </summary>
        private void BindCommands()
        {
            this.cbAccounts.CommandBindings.Add(new CommandBinding(
                CustomCommands.ChangeUserAccountSelectionCommand,
                CustomCommands.ExecuteChangeUserAccountSelectionCommand,
                CustomCommands.CanExecuteChangeUserAccountSelectionCommand));

            this.CommandBindings.Add(new CommandBinding(
                CustomCommands.SaveDataCommand,
                CustomCommands.ExecuteSaveDataCommand,
                CustomCommands.CanExecuteSaveDataCommand));
        }

        #endregion
    }
}
