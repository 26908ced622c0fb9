using Brirotro.TelneVia.Commands.TransferDialog;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Brirotro.TelneVia.Views.TransferDialog
{
    /// <summary>
    /// Interaktionslogik für ViewAttachments.xaml
    /// </summary>
    public partial class ViewAttachments : UserControl
    {
        private WindowTransferDialog _winTransDia;
        public ViewAttachments(WindowTransferDialog winTransDia)
        {
            this.InitializeComponent();
            this._winTransDia = winTransDia;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = _winTransDia.DynamicDataModelTransferDialog;

            if (this != null)
            {
                BindCommands(this);
            }
            CommandManager.InvalidateRequerySuggested();
            ThemeChanger.Instance.ChangeTheme(this);

        }

        public static void BindCommands(UserControl userControl)
        {
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.CancelCommand, CustomCommands.ExecuteCancelCommand, CustomCommands.CanExecuteCancelCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.NextCommand, CustomCommands.ExecuteNextCommand, CustomCommands.CanExecuteNextCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.StartTransferCommand, CustomCommands.ExecuteStartTransferCommand, CustomCommands.CanExecuteStartTransferCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.RemoveRecipientCommand, CustomCommands.ExecuteRemoveRecipientCommand, CustomCommands.CanExecuteRemoveRecipientCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.PreviousCommand, CustomCommands.ExecutePreviousCommand, CustomCommands.CanExecutePreviousCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.AddCommand, CustomCommands.ExecuteAddCommand, CustomCommands.CanExecuteAddCommand));
        }
    }
}
