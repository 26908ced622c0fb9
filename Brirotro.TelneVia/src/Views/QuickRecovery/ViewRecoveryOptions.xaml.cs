using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.Quick;
using Brirotro.TelneVia.Custom.Helpers;

namespace Brirotro.TelneVia.Views.QuickRecovery
{
    /// <summary>
    /// Interaction logic for ViewRecoveryOptions.xaml.
    /// </summary>
    public partial class ViewRecoveryOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewRecoveryOptions"/> class.
        /// </summary>
        public ViewRecoveryOptions()
        {
            // Builds the controls declared in the XAML before any event handler can use them.
            InitializeComponent();
        }

        /// <summary>
        /// Fired when this user control was loaded.
        /// </summary>
        /// <param name="sender"><inheritdoc /></param>
        /// <param name="e"><inheritdoc /></param>
        private void ViewRecoveryOptions_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this != null)
            {
                // Runs on every Loaded event, so a control loaded more than once gets the check
                // binding added again.
                BindCommands(this);
            }
        }

        /// <summary>
        /// Binds Commands to this user control.
        /// </summary>
        /// <param name="userControl">User control to be bound.</param>
        public static void BindCommands(UserControl userControl)
        {
            // Static so any user control can receive the same check binding.
            // CanExecuteCheckCommand decides when the command is enabled.
            userControl.CommandBindings.Add(new CommandBinding(CustomCommandsQuick.CheckCommand, CustomCommandsQuick.ExecuteCheckCommand, CustomCommandsQuick.CanExecuteCheckCommand));
        }

        /// <summary>
        /// Fired, when any toggle button was checked.
        /// </summary>
        /// <param name="sender"><inheritdoc /></param>
        /// <param name="e"><inheritdoc /></param>
        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Calls the execute handler directly with the checked button as sender and no command
            // arguments. This skips CanExecuteCheckCommand.
            CustomCommandsQuick.ExecuteCheckCommand(sender, null);
        }

        /// <summary>
        /// Action on radio button grid, when mouse clicked.
        /// </summary>
        /// <param name="sender"><inheritdoc /></param>
        /// <param name="e"><inheritdoc /></param>
        private void RadioButtonGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only grid rows are handled; a click from any other sender is ignored.
            if (!(sender is Grid))
            {
                return;
            }

            RadioButton btn = UIHelper.FindChild<RadioButton>((Grid)sender);
            if (btn != null)
            {
                // Lets a click anywhere on the grid select its radio button. Nothing happens when
                // the grid holds none.
                btn.IsChecked = true;
            }
        }
    }
}
