/*
 * Code-behind for a number input row: an editable combo box with buttons shown according to the
 * entry style. It expects a RecipientAddressBookEntryWrapperObj as DataContext and sets that
 * object's HasContent flag from whether the box holds text, both on load and on each edit, and it
 * binds the row's commands on load.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.TransferDialog;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using UserControl = System.Windows.Controls.UserControl;

namespace Brirotro.TelneVia.Custom.TransferDialog
{
    /// <summary>
    /// Interaction logic for NumberEntry.xaml
    /// </summary>
    public partial class NumberEntry : UserControl
    {
        private NumberEntryStyle _setEntryStyle;

        [SuppressMessage("AddinExpress.SyntaxKit", "ADXSK005:SyntaxKit: Avoid constructors for an AddinExpress.OL.AddinExpressDockableView object or for "
        + "an UserControl object used as a content for AddinExpress.OL.AddinExpressDockableView.", Justification = "<Pending>")]
        public NumberEntry()
        {

            InitializeComponent();
        }

        /// <summary>
        /// The cast throws if DataContext is not a RecipientAddressBookEntryWrapperObj, and text
        /// that is already filled in makes HasContent start as true.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this != null)
            {
                BindCommands(this);
            }

            ((RecipientAddressBookEntryWrapperObj)DataContext).HasContent = cbNumberEntry.Text.Length > 0;
        }

        /// <summary>
        /// Routes the add, remove and address-book commands raised inside the control to the shared
        /// execute and can-execute handlers.
        /// </summary>
        public static void BindCommands(UserControl userControl)
        {
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.AddNumber, CustomCommands.ExecuteAddNumberCommand, CustomCommands.CanExecuteAddNumberCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.RemoveNumber, CustomCommands.ExecuteRemoveNumberCommand, CustomCommands.CanExecuteRemoveNumberCommand));
            userControl.CommandBindings.Add(new CommandBinding(CustomCommands.OpenAddressBook, CustomCommands.ExecuteOpenAddressBookCommand, CustomCommands.CanExecuteOpenAddressBookCommand));
        }

        public NumberEntryStyle SetEntryStyle
        {
            get
            {
                return _setEntryStyle;
            }
            // Resets all three buttons to hidden, then shows the paper bin for
            // AdditionalNumberInput, or the add and address-book buttons for any other style.
            set
            {
                BtnAddEntry.Visibility = Visibility.Hidden;
                BtnAddressBook.Visibility = Visibility.Hidden;
                BtnPaperBin.Visibility = Visibility.Hidden;

                if (value == NumberEntryStyle.AdditionalNumberInput)
                {
                    BtnPaperBin.Visibility = Visibility.Visible;
                }
                else
                {
                    BtnAddEntry.Visibility = Visibility.Visible;
                    BtnAddressBook.Visibility = Visibility.Visible;
                }

                _setEntryStyle = value;
            }
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ((ComboBox)sender).IsDropDownOpen = false;

            // Past 40 characters only Backspace, the arrow keys, Delete, Home and End get through,
            // so typing stops at 41 characters; pasting skips this check.
            if (((ComboBox)sender).Text.Length > 40 && (e.Key != Key.Back && e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Delete && e.Key != Key.Home && e.Key != Key.End))
            {
                e.Handled = true;
            }
        }

        private void BtnPaste_OnClick(object sender, RoutedEventArgs e)
        {
            // Only plain text is taken, and it replaces the whole entry rather than being inserted
            // at the caret.
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                cbNumberEntry.Text = Clipboard.GetText(TextDataFormat.Text);
            }
        }

        /// <summary>
        /// Empty text gives false; any character gives true.
        /// </summary>
        private void CbNumberEntry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ((RecipientAddressBookEntryWrapperObj)DataContext).HasContent = ((ComboBox)sender).Text.Length > 0;
        }
    }
}
