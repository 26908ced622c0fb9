/*
 * Code-behind for the attachments step of the transfer dialog. The constructor keeps the owning
 * WindowTransferDialog. On Loaded the control takes that window's DynamicDataModelTransferDialog
 * as DataContext, attaches the dialog's shared command handlers from CustomCommands, asks WPF to
 * requery command states and applies the current theme. Each list item and each remove button gets
 * its own command binding as it loads, so the select and remove commands are bound on the element
 * that raised them rather than only on the whole control.
 */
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
        /// <summary>
        /// Owning dialog window, set in the constructor and read on Loaded for its data model.
        /// </summary>
        private WindowTransferDialog _winTransDia;
        public ViewAttachments(WindowTransferDialog winTransDia)
        {
            this.InitializeComponent();
            this._winTransDia = winTransDia;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The model is read from the window at load time, so the bound model is whatever the
            // window holds when the control loads.
            this.DataContext = _winTransDia.DynamicDataModelTransferDialog;

            if (this != null)
            {
                BindCommands(this);
            }
            // Makes WPF re-run every CanExecute handler now that the bindings and the DataContext
            // exist, so command states are evaluated against the new model.
            CommandManager.InvalidateRequerySuggested();
            ThemeChanger.Instance.ChangeTheme(this);

        }

        /// <summary>
        /// Adds six bindings that route each navigation and edit command to its Execute and
        /// CanExecute pair in CustomCommands. Each call adds new bindings without checking for
        /// existing ones.
        /// </summary>
        public static void BindCommands(UserControl userControl)
        {
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.CancelCommand, CustomCommands.ExecuteCancelCommand, CustomCommands.CanExecuteCancelCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.NextCommand, CustomCommands.ExecuteNextCommand, CustomCommands.CanExecuteNextCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.StartTransferCommand, CustomCommands.ExecuteStartTransferCommand, CustomCommands.CanExecuteStartTransferCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.RemoveRecipientCommand, CustomCommands.ExecuteRemoveRecipientCommand, CustomCommands.CanExecuteRemoveRecipientCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.PreviousCommand, CustomCommands.ExecutePreviousCommand, CustomCommands.CanExecutePreviousCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.AddCommand, CustomCommands.ExecuteAddCommand, CustomCommands.CanExecuteAddCommand));
        }

        /// <summary>
        /// A click on an attachment selects it, so that it is switched on or off together with the next one.
        /// </summary>
        private void ListViewItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The cast requires the handler to be attached only to ListViewItem elements; any
            // other sender throws InvalidCastException.
            ListViewItem item = (ListViewItem)sender;
            item.CommandBindings.Add(new CommandBinding(CustomCommands.ListBoxItemSelectCommand, CustomCommands.ExecuteListBoxItemSelectCommand, CustomCommands.CanExecuteListBoxItemSelectCommand));
            // A plain left click raises the select command on this item, which has its own binding
            // above.
            item.InputBindings.Add(new MouseBinding(CustomCommands.ListBoxItemSelectCommand, new MouseGesture(MouseAction.LeftClick)));
        }

        /// <summary>
        /// The remove command needs the button of the attachment as sender.
        /// </summary>
        private void RemoveAttachmentButton_OnLoaded(object sender, RoutedEventArgs e)
        {
            ((Button)sender).CommandBindings.Add(new CommandBinding(CustomCommands.RemoveAttachmentCommand, CustomCommands.ExecuteRemoveAttachmentCommand, CustomCommands.CanExecuteRemoveAttachmentCommand));
        }
    }
}
