/*
 * Defines the routed commands of the quick recovery windows with their Execute and CanExecute
 * handlers. For paging, OK and code generation, the handler takes the sender as the window, reads
 * its data context as the matching view model and forwards the action to it. Where an as-cast or
 * pattern fails, those handlers do nothing. Cancel closes the window directly. The check command
 * starts from a radio button, walks up the visual tree to the recovery window and uses the
 * button's Tag as the view chain state. Code generation has a real enabling condition; every other
 * command is always enabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Brirotro.TelneVia.Custom;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.ViewModels;
using Brirotro.TelneVia.Windows;


// ReSharper disable once CheckNamespace
namespace Brirotro.TelneVia.Commands.Quick
{
    internal class CustomCommandsQuick
    {
        // Create custom routed commands
        private static readonly RoutedUICommand _next = new RoutedUICommand("Go To Next", "NextCommand", typeof(CustomCommandsQuick));
        private static readonly RoutedUICommand _cancel = new RoutedUICommand("Cancel Dialog", "CancelCommand", typeof(CustomCommandsQuick));
        private static readonly RoutedUICommand _previous = new RoutedUICommand("Go To Previous", "PreviousCommand", typeof(CustomCommandsQuick));
        private static readonly RoutedUICommand _ok = new RoutedUICommand("OK", "OkCommand", typeof(CustomCommandsQuick));
        private static readonly RoutedUICommand _checked = new RoutedUICommand("Check", "CheckCommand", typeof(CustomCommandsQuick));
        private static readonly RoutedUICommand _generateCode = new RoutedUICommand("Generate Code", "GenerateCodeCommand", typeof(CustomCommandsQuick));
        private static readonly RoutedUICommand _selectionChanged = new RoutedUICommand("Selection Changed", "SelectionChangedCommand", typeof(CustomCommandsQuick));

        public static RoutedCommand SelectionChangedCommand { get { return _selectionChanged; } }

        public static void ExecuteSelectionChangedCommand(object sender, ExecutedRoutedEventArgs e)
        {
        }

        public static void CanExecuteSelectionChangedCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedCommand GenerateCodeCommand { get { return _generateCode; } }

        public static void ExecuteGenerateCodeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var window = sender as WindowQuickRecoveryGenerate;
            var viewModel = window?.DataContext as WindowQuickRecoveryGenerateViewModel;


            // The ?. chain turns the call into a no-op when the sender is not the generate window
            // or its data context is not the expected view model; the request itself is passed
            // null.
            viewModel?.RequestAndShowRecoveryCode(null);
        }

        public static void CanExecuteGenerateCodeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // True only when all three steps hold: the sender is the generate window, its data
            // context is the generate view model, and that model says the user may create a
            // recovery code; any failed step gives false.
            e.CanExecute = (sender is WindowQuickRecoveryGenerate window) && window.DataContext is WindowQuickRecoveryGenerateViewModel viewModel && viewModel.UserIsAbleToCreateRecoveryCode;
        }

        public static RoutedCommand CheckCommand { get { return _checked; } }

        public static void ExecuteCheckCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Each guard returns silently, so a check raised outside a recovery window changes
            // nothing.
            if(sender == null )
            {
                return;
            }

            // Get parent window 
            WindowQuickRecovery parentWindow = UIHelper.FindVisualParent<WindowQuickRecovery>(sender as UIElement);

            if(parentWindow == null)
            {
                return;
            }

            WindowQuickRecoveryViewModel windowViewModel = parentWindow.DataContext as WindowQuickRecoveryViewModel;

            if(windowViewModel == null)
            { 
                return; 
            }

            // The Tag must hold a boxed ViewChainStates value, because the cast unboxes it; a tag
            // of another type, such as a string, cannot be unboxed to the enum.
            RadioButton button = ((RadioButton)sender);

            // Cast tag as status type
            windowViewModel.SetViewChain((ViewChainStates)button.Tag);
        }

        public static void CanExecuteCheckCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedCommand OkCommand { get { return _ok; } }

        public static void ExecuteOkCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The type pattern is already false for null; closing with a result is left to the
            // view model, which receives the dialog itself.
            if (sender != null && sender is WindowQuickRecovery recoveryDialog)
            {
                (recoveryDialog.DataContext as WindowQuickRecoveryViewModel)?.CloseRecoveryDialogWithResult(recoveryDialog);
            }
        }

        public static void CanExecuteOkCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedUICommand CancelCommand { get { return _cancel; } }

        public static void ExecuteCancelCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is WindowQuickRecovery win)
            {
                // Cancel closes the window without involving the view model.
                win.Close();
            }
        }

        public static void CanExecuteCancelCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedCommand NextCommand { get { return _next; } }

        public static void ExecuteNextCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender is expected to be the recovery window itself, and GetWindow then returns
            // that same window.
            WindowQuickRecovery recoveryWindow = (WindowQuickRecovery)Window.GetWindow(sender as Window);

            (recoveryWindow?.DataContext as WindowQuickRecoveryViewModel)?.NextPage();
        }

        public static void CanExecuteNextCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedCommand PreviousCommand { get { return _previous; } }

        public static void ExecutePreviousCommand(object sender, ExecutedRoutedEventArgs e)
        {
            WindowQuickRecovery recoveryWindow = (WindowQuickRecovery)Window.GetWindow(sender as Window);

            (recoveryWindow?.DataContext as WindowQuickRecoveryViewModel)?.PreviousPage();
        }

        public static void CanExecutePreviousCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
