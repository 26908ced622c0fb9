/*
 * Handles the password-input commands of the transfer dialog. Copying writes the server-generated
 * password held by the transfer settings' data model to the clipboard. The password text turns
 * green only when reading the clipboard back returns that same text. Generating asks the static
 * password controller for a new password and resets the colour to the view's FontForeground brush,
 * so a green mark lasts only until the next generation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NLog;
using Brirotro.TelneVia.Controllers.PasswordInput;
using Brirotro.TelneVia.Custom;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Views.PasswordInput;
using Brirotro.TelneVia.Windows;

namespace Brirotro.TelneVia.Commands.PasswordInput;

internal static class CustomCommands
{
    private static Logger log = LogManager.GetCurrentClassLogger();

    public static RoutedUICommand CopyPasswordToClipboardCommand { get; } = new RoutedUICommand("Copy Password To Clipboard", "CopyPasswordToClipboardCommand", typeof(CustomCommands));

    public static void ExecuteCopyPasswordToClipboardCommand(object sender, ExecutedRoutedEventArgs e)
    {
        // The owning window is taken as a WindowTransferDialog; when GetWindow finds none, the
        // null check below skips the copy.
        var parent = (WindowTransferDialog)Window.GetWindow(sender as Control);

        if (parent != null)
        {
            //Copy the generated password to the clipboard
            try
            {
                // Any exception from the clipboard calls, such as the clipboard being held by
                // another process, is only logged, and the text colour stays as it was.
                Clipboard.SetText(parent.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.ServerGeneratedPassword);

                //Check whether the clipboard actually contains this generated password. If so, mark it as green, otherwise mark it as black.
                var passwordInput = sender as ViewPasswordInput;
                // Reading the clipboard back confirms the copy really landed instead of trusting
                // SetText alone.
                if (parent.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.ServerGeneratedPassword.Equals(Clipboard.GetText()))
                {
                    passwordInput.tbServerGeneratedPassword.Foreground = Brushes.Green; 
                }
                else
                {
                    passwordInput.tbServerGeneratedPassword.Foreground = Brushes.Black;
                }
            }
            catch (Exception ex)
            {
                //nothing can be done to fix this exception
                log.Warn(ex, "Failed to copy password to clipboard.");
            }
        }

    }

    public static void CanExecuteCopyPasswordToClipboardCommand(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }

    public static RoutedUICommand GenerateNewPasswordCommand { get; } = new RoutedUICommand("Generate New Password", "GenerateNewPasswordCommand", typeof(CustomCommands));

    public static void ExecuteGenerateNewPasswordCommand(object sender, ExecutedRoutedEventArgs e)
    {
        //Get parent window to get the transferSettings
        WindowTransferDialog parentTransferDialog = (WindowTransferDialog)Window.GetWindow(sender as Control);

        //Get parent Control to display new password
        var parentTransferSettings = UIHelper.FindVisualParent<Views.TransferDialog.ViewTransferSettings>(sender as ViewPasswordInput);

        // The request receives both the enclosing ViewTransferSettings, which displays the new
        // password, and the dialog window.
        ControllerPasswordInputStatic.RequestPasswordFromServer(parentTransferSettings, parentTransferDialog);

        var passwordInput = sender as ViewPasswordInput;
        // Resetting the colour clears any green mark from an earlier copy, since the new password
        // is not on the clipboard yet.
        passwordInput.tbServerGeneratedPassword.Foreground = (passwordInput.Resources["FontForeground"] as SolidColorBrush);
    }

    public static void CanExecuteGenerateNewPasswordCommand(object sender, CanExecuteRoutedEventArgs e)
    {
        e.CanExecute = true;
    }
}
