/*
 * Hosts the quick recovery code generation dialog, whose view model is built from the persisted
 * user accounts. Commands for generating a code and for reacting to selection changes are bound
 * when the window loads. A change of the selected account asks the view model to recheck
 * recoverability. Each click on the generate button disables that button for five seconds using a
 * shared timer.
 */
#region using-directives
using Brirotro.TelneVia.Commands.Quick;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.ViewModels;
using System.Windows;
using System.Windows.Controls;
using WpfPageTransitions;
using Brirotro.TelneVia.Themes;
#endregion

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowQuickRecoveryGenerate.xaml
    /// </summary>
    public partial class WindowQuickRecoveryGenerate : Window
    {
        /// <summary>
        /// A Windows Forms timer raises Tick on the thread that created it, here the UI thread, so
        /// the tick handler can change the button directly.
        /// </summary>
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowQuickRecoveryGenerate"/> class.
        /// </summary>
        public WindowQuickRecoveryGenerate()
        {
            this.InitializeComponent();
            this.Title = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("QuickRecoveryGenerateWindowHeaderLabel", "Text");
            this.Icon = new CryptshareResourceManager().CryptShareWindowIcon;

            // init model and state
            this.DataContext = new WindowQuickRecoveryGenerateViewModel(PersistentDataModelUserSettings.Instance.UserAccounts);
            ThemeChanger.Instance.ChangeTheme(this);
        }

        /// <summary>
        /// Handles the Loaded event of the page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void WindowQuickRecoveryGenerate_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this != null)
            {
                // Bindings are added on Loaded, so the generate and selection-changed commands
                // have no handlers on this window before it loads.
                WindowQuickRecoveryGenerate.BindCommands(this);
            }
        }

        /// <summary>
        /// Binds the commands.
        /// </summary>
        /// <param name="userControl">The user control.</param>
        public static void BindCommands(Window userControl)
        {
            userControl.CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommandsQuick.GenerateCodeCommand, 
                CustomCommandsQuick.ExecuteGenerateCodeCommand, CustomCommandsQuick.CanExecuteGenerateCodeCommand));
            userControl.CommandBindings.Add(new System.Windows.Input.CommandBinding(CustomCommandsQuick.SelectionChangedCommand, 
                CustomCommandsQuick.ExecuteSelectionChangedCommand, CustomCommandsQuick.CanExecuteSelectionChangedCommand));
        }

        private void AccountsComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view model is reached only if DataContext holds a
            // WindowQuickRecoveryGenerateViewModel; a null or different context makes this handler
            // do nothing.
            if (this.DataContext != null)
            {
                var viewModel = this.DataContext as WindowQuickRecoveryGenerateViewModel;

                if (viewModel != null)
                {
                    viewModel.CheckIfClientIsRecoverable(null);
                }
            }
        }

        private void ButtonBaseGenerate_OnClick(object sender, RoutedEventArgs e)
        {
            Button sndBtn = sender as Button;

            if (sndBtn != null)
            {
                sndBtn.IsEnabled = false;
                // 5000 ms, so the button stays disabled for five seconds after each click.
                _timer.Interval = 5000;
                // The handler is first declared as null so the lambda can refer to itself and
                // unsubscribe on its first tick. Without this, handlers would pile up on the
                // shared timer across clicks.
                System.EventHandler onTick = null;
                onTick = (s, ev) =>
                {
                    sndBtn.IsEnabled = true;
                    _timer.Stop();
                    _timer.Tick -= onTick;
                };
                _timer.Tick += onTick;
                _timer.Start();
            }
        }
    }
}
