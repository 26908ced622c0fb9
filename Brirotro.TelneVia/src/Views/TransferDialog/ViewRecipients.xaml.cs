/*
 * Shows the recipients step of the transfer dialog, reading its data from the window passed to the
 * constructor. On Loaded the control binds to that window's dynamic model, registers the dialog's
 * commands (all handled by static CustomCommands methods) and asks WPF to re-evaluate their
 * CanExecute states. Each list item and each remove button gets its own bindings when it loads, so
 * those handlers receive that element as sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.TransferDialog;
using Brirotro.TelneVia.Windows;

namespace Brirotro.TelneVia.Views.TransferDialog
{
    public partial class ViewRecipients : UserControl
    {
        #region Fields

        private WindowTransferDialog _winTransDia;

        #endregion Fields

        #region Constructors

        public ViewRecipients(WindowTransferDialog winTransDia)
        {
            InitializeComponent();
            _winTransDia = winTransDia;
        }

        #endregion Constructors

        #region Methods

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The window's model is assigned on Loaded, so XAML bindings resolve against it only
            // after the control has loaded.
            DataContext = _winTransDia.DynamicDataModelTransferDialog;
            if (this != null)
            {
                BindCommands(this);
            }
            // Makes WPF call the CanExecute handlers again now that the bindings exist, so buttons
            // do not wait for the next input event to update their enabled state.
            CommandManager.InvalidateRequerySuggested();

        }

        public static void BindCommands(UserControl userControl)
        {
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.CancelCommand, CustomCommands.ExecuteCancelCommand, CustomCommands.CanExecuteCancelCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.NextCommand, CustomCommands.ExecuteNextCommand, CustomCommands.CanExecuteNextCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.StartTransferCommand, CustomCommands.ExecuteStartTransferCommand, CustomCommands.CanExecuteStartTransferCommand));
            // A remove button's own binding is found before this one, because routing starts at
            // the command target and bubbles up.
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.RemoveRecipientCommand, CustomCommands.ExecuteRemoveRecipientCommand, CustomCommands.CanExecuteRemoveRecipientCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.PreviousCommand, CustomCommands.ExecutePreviousCommand, CustomCommands.CanExecutePreviousCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.AddCommand, CustomCommands.ExecuteAddCommand, CustomCommands.CanExecuteAddCommand));
        }

        /// <summary>
        /// A click on a recipient marks it for removal together with the next removed one.
        /// </summary>
        private void ListBoxItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = (ListBoxItem)sender;
            item.CommandBindings.Add(new CommandBinding(CustomCommands.ListBoxItemSelectCommand, CustomCommands.ExecuteListBoxItemSelectCommand, CustomCommands.CanExecuteListBoxItemSelectCommand));
            // A left click on the item raises the select command with the item as target, so the
            // item's binding handles it and passes the item as sender.
            item.InputBindings.Add(new MouseBinding(CustomCommands.ListBoxItemSelectCommand, new MouseGesture(MouseAction.LeftClick)));
        }

        /// <summary>
        /// The remove command needs the button of the recipient as sender.
        /// </summary>
        private void RemoveRecipientButton_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((Button)sender).CommandBindings.Add(new CommandBinding(CustomCommands.RemoveRecipientCommand, CustomCommands.ExecuteRemoveRecipientCommand, CustomCommands.CanExecuteRemoveRecipientCommand));
        }
        #endregion Methods
    }
}
