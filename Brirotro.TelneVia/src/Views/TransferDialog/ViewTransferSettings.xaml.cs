using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.TransferDialog;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Models.PasswordInput;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.Windows;

namespace Brirotro.TelneVia.Views.TransferDialog
{
    /// <summary>
    /// Interaction logic for ViewTransferSettings.xaml: the options of the transfer, QUICK and the password.
    /// </summary>
    public partial class ViewTransferSettings : UserControl
    {
        private WindowTransferDialog _winTransDia;

        public ViewTransferSettings(WindowTransferDialog winTransDia)
        {
            this.InitializeComponent();
            this._winTransDia = winTransDia;
            this.viewPasswordInput.DataContext = DynamicDataModelPasswordInput;
        }

        /// <summary>
        /// The state of the password input.
        /// </summary>
        public DynamicDataModelPasswordInput DynamicDataModelPasswordInput { get; } = new DynamicDataModelPasswordInput();

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this != null)
            {
                BindCommands(this);
            }

            ControllerViewTransferSettingsStatic.ProcessEncryptMessageOption(_winTransDia.DynamicDataModelTransferDialog, this);
            CommandManager.InvalidateRequerySuggested();
            ThemeChanger.Instance.ChangeTheme(this);
        }

        public static void BindCommands(UserControl userControl)
        {
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.CancelCommand, CustomCommands.ExecuteCancelCommand, CustomCommands.CanExecuteCancelCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.NextCommand, CustomCommands.ExecuteNextCommand, CustomCommands.CanExecuteNextCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.StartTransferCommand, CustomCommands.ExecuteStartTransferCommand, CustomCommands.CanExecuteStartTransferCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.PreviousCommand, CustomCommands.ExecutePreviousCommand, CustomCommands.CanExecutePreviousCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.PasswordModeCommand, CustomCommands.ExecutePasswordModeCommand, CustomCommands.CanExecutePasswordModeCommand));
        }

        private void TbQuickActivated_OnClick(object sender, RoutedEventArgs e)
        {
            ControllerViewTransferSettingsStatic.ProcessPasswordOptionVisibility(_winTransDia.DynamicDataModelTransferDialog, this);
        }
    }
}
