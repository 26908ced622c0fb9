/*
 * Collects a download password and lets the user press and hold to reveal it by swapping a
 * PasswordBox for a TextBox. Pressing copies the password into the TextBox and shows it. Releasing
 * copies any edits back and restores the masked box, with the caret placed at the end in both
 * directions. Visibility handlers move focus to whichever box appears. When the control is hidden,
 * they clear both boxes and return to masked mode, so a reused instance starts empty. Submission
 * runs through the prove-password command bound in the constructor.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.TransferManager;
using Brirotro.TelneVia.Logging;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Custom.TransferManager.Download
{
    public partial class DownloadPasswordInput : UserControl
    {
        public DownloadPasswordInput()
        {
            InitializeComponent();
            if (this != null)
            {
                BindCommands(this);
            }
        }

        public void BindCommands(UserControl userControl)
        {
            CommandBindings.Add(new CommandBinding(CustomCommands.ProvePasswordCommand, CustomCommands.ExecuteProvePasswordCommand, CustomCommands.CanExecuteProvePasswordCommand));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }



        private void ShowPasswordButton_Pressed(object sender, MouseButtonEventArgs e)
        {
            tbDownloadPassword.Text = pbDownloadPassword.Password;
            tbDownloadPassword.Visibility = Visibility.Visible;
            pbDownloadPassword.Visibility = Visibility.Hidden;

            // We need to make sure the caret is at the end as well
            tbDownloadPassword.SelectionStart = tbDownloadPassword.Text.Length;
        }

        private void ShowPasswordButton_Released(object sender, MouseButtonEventArgs e)
        {
            pbDownloadPassword.Password = tbDownloadPassword.Text;
            tbDownloadPassword.Visibility = Visibility.Hidden;
            pbDownloadPassword.Visibility = Visibility.Visible;

            // We need to make sure the caret is at the end as well
            SetSelection(pbDownloadPassword, tbDownloadPassword.Text.Length, 0);
        }

        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // PasswordBox has no public way to set the caret, so its non-public Select(start,
            // length) method is found by reflection. A length of 0 puts the caret at start without
            // selecting text.
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }


        private void PbDownloadPassword_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The same handler serves both boxes, and the type patterns pick whichever one just
            // became visible.
            if (sender is PasswordBox passwordBox && passwordBox.Visibility == Visibility.Visible)
            {
                passwordBox.Focus();
            }

            if (sender is TextBox textBox && textBox.Visibility == Visibility.Visible)
            {
                textBox.Focus();
            }
        }


        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // since we are reusing this control, we need to make sure that when we hide the control, the password is no longer visible and the input is cleared...
            if (!(bool) e.NewValue && (bool) e.OldValue)
            {
                tbDownloadPassword.Text = "";
                pbDownloadPassword.Password = "";
                // The handler ignores its arguments, so passing null is fine. It copies the
                // now-empty text back, hides the text box and shows the masked box.
                ShowPasswordButton_Released(null, null);
            }
        }
    }
}
