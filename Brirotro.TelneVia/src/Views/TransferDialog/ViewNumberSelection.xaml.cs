/*
 * Code-behind for the number selection step of the transfer dialog, bound to the recipient's
 * address book entry reference held by the owning window's data model. On Loaded it attaches the
 * shared dialog commands, sets the DataContext and then hands the control to
 * ControllerViewNumberSelection, so the controller call comes after the DataContext is in place.
 * Check box events are forwarded to the same controller together with the enclosing
 * ViewNumberSelection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Commands.TransferDialog;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Windows;

namespace Brirotro.TelneVia.Views.TransferDialog
{
    /// <summary>
    /// Interaktionslogik für ViewNumberSelection.xaml
    /// </summary>
    public partial class ViewNumberSelection : UserControl
    {
        /// <summary>
        /// Owning dialog window; its data model supplies the DataContext on Loaded.
        /// </summary>
        private WindowTransferDialog _winTransDia;
        public ViewNumberSelection(WindowTransferDialog winTransDia)
        {
            this.InitializeComponent();
            this._winTransDia = winTransDia;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this != null)
            {
                BindCommands(this);
            }

            // This view binds to one nested reference of the dialog model rather than to the whole
            // model.
            this.DataContext = _winTransDia.DynamicDataModelTransferDialog.RecipientListAddressBookEntryReference;
            ControllerViewNumberSelection.InitiateNumberSelectionView(this);
        }

        /// <summary>
        /// The same six bindings as the attachments view plus PasswordModeCommand, seven in all.
        /// </summary>
        public static void BindCommands(UserControl userControl)
        {
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.CancelCommand, CustomCommands.ExecuteCancelCommand, CustomCommands.CanExecuteCancelCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.NextCommand, CustomCommands.ExecuteNextCommand, CustomCommands.CanExecuteNextCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.StartTransferCommand, CustomCommands.ExecuteStartTransferCommand, CustomCommands.CanExecuteStartTransferCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.RemoveRecipientCommand, CustomCommands.ExecuteRemoveRecipientCommand, CustomCommands.CanExecuteRemoveRecipientCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.PreviousCommand, CustomCommands.ExecutePreviousCommand, CustomCommands.CanExecutePreviousCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.AddCommand, CustomCommands.ExecuteAddCommand, CustomCommands.CanExecuteAddCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.PasswordModeCommand, CustomCommands.ExecutePasswordModeCommand, CustomCommands.CanExecutePasswordModeCommand));
        }

        private void SelectCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // The enclosing view is looked up from the check box through the visual tree and
            // passed, with the unchanged event args, to the controller.
            ControllerViewNumberSelection.ManageCheckBoxSelection(UIHelper.FindVisualParent<ViewNumberSelection>(sender as System.Windows.UIElement), e);
        }

    }
}
