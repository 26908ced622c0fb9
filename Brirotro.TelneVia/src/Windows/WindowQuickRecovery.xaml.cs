#region using-directives
using System.Windows;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.Quick;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.ViewModels;
#endregion

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowQuickRecovery.xaml: recovers QUICK on this client with a recovery code, or resets it.
    /// </summary>
    public partial class WindowQuickRecovery : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowQuickRecovery"/> class.
        /// </summary>
        /// <param name="accountSettingsObj">The account whose QUICK is recovered.</param>
        /// <param name="recoveryInformation">The QUICK clients of the user and the contact of the administrator.</param>
        /// <param name="fromTransferDialog">Whether the transfer dialog opened the window (its only opener).</param>
        public WindowQuickRecovery(AccountSettingsObj accountSettingsObj, QuickRecoveryInformation recoveryInformation, bool fromTransferDialog)
        {
            this.InitializeComponent();
            this.Title = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("QuickRecoveryWindowHeader", "Text");
            this.Icon = new CryptshareResourceManager().CryptShareWindowIcon;

            this.DataContext = new WindowQuickRecoveryViewModel(accountSettingsObj, recoveryInformation, PageTransitionControl);
            ThemeChanger.Instance.ChangeTheme(this);
        }

        private void WindowQuickRecovery_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this != null)
            {
                WindowQuickRecovery.BindCommands(this);
            }
        }

        public static void BindCommands(Window window)
        {
            window.CommandBindings.Add(new CommandBinding(CustomCommandsQuick.OkCommand, CustomCommandsQuick.ExecuteOkCommand, CustomCommandsQuick.CanExecuteOkCommand));
            window.CommandBindings.Add(new CommandBinding(CustomCommandsQuick.CancelCommand, CustomCommandsQuick.ExecuteCancelCommand, CustomCommandsQuick.CanExecuteCancelCommand));
            window.CommandBindings.Add(new CommandBinding(CustomCommandsQuick.NextCommand, CustomCommandsQuick.ExecuteNextCommand, CustomCommandsQuick.CanExecuteNextCommand));
            window.CommandBindings.Add(new CommandBinding(CustomCommandsQuick.PreviousCommand, CustomCommandsQuick.ExecutePreviousCommand, CustomCommandsQuick.CanExecutePreviousCommand));
        }
    }
}
