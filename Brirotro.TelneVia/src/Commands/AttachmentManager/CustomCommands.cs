/*
 * Defines the routed commands for the attachment manager and the verification subpane, each with
 * static Execute and CanExecute handlers that views attach through command bindings. Each handler
 * finds its data from the sender: a button's data context, a list view's selection, or the
 * subpane's code box. It then passes that data to the static mail inspector controller or to the
 * controller of the enclosing subpane host.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Brirotro.TelneVia.Controllers.AttachmentManager;
using Brirotro.TelneVia.Custom;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Views.AttachmentManager;

// ReSharper disable once CheckNamespace
namespace Brirotro.TelneVia.Commands.AttachmentManager
{
    /// <summary>
    /// Holds one static command instance per action, so every binding that names a property shares
    /// the same command object.
    /// </summary>
    internal class CustomCommands
    {
        // Create custom routed commands
        private static readonly RoutedUICommand _storeCode = new RoutedUICommand("Store Veri Code", "StoreCodeCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _removeAttachment = new RoutedUICommand("Remove Attachment", "RemoveAttachmentCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _removeSelectedAttachments = new RoutedUICommand("Remove Selected Attachments", "RemoveSelectedAttachmentsCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _openFileDialog = new RoutedUICommand("Open File Dialog", "OpenFileDialogCommand", typeof(CustomCommands));

        public static RoutedUICommand OpenFileDialogCommand { get { return _openFileDialog; } }

        public static void ExecuteOpenFileDialogCommand(object sender, ExecutedRoutedEventArgs e)
        {
            ControllerMailInspectorStatic.ShowAttachmentFileDialog();
        }

        public static void CanExecuteOpenFileDialogCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedUICommand RemoveAttachmentCommand { get { return _removeAttachment; } }

        public static void ExecuteRemoveAttachmentCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The sender is cast directly to Button, so the binding belongs on the remove button
            // whose data context is the attachment row.
            Button clickedButton = (Button)sender;
            AttachmentObj targetObject = clickedButton.DataContext as AttachmentObj;
            ControllerMailInspectorStatic.RemoveSingleAttachmentFromAttachmentManager(targetObject);
        }

        public static void CanExecuteRemoveAttachmentCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedUICommand RemoveSelectedAttachmentsCommand { get { return _removeSelectedAttachments; } }

        public static void ExecuteRemoveSelectedAttachmentsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Any other sender type makes this command do nothing.
            if (sender is ListView)
            {
                ListView owningListViewControl = sender as ListView;
                // The selection is copied before anything is removed, so removals that shrink the
                // bound items, and with them SelectedItems, never change the collection being
                // enumerated.
                var selectedAttachments = new List<AttachmentObj>();

                foreach (AttachmentObj attachmentObj in owningListViewControl.SelectedItems)
                {
                    selectedAttachments.Add(attachmentObj);
                }

                foreach (AttachmentObj attachmentObj in selectedAttachments)
                {
                    ControllerMailInspectorStatic.RemoveSingleAttachmentFromAttachmentManager(attachmentObj);
                }
            }
        }

        public static void CanExecuteRemoveSelectedAttachmentsCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedCommand StoreCodeCommand { get { return _storeCode; } }

        public static void ExecuteStoreCodeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var verificationSubpane = sender as ViewVerificationSubpane;
            var wpfSubpaneHost = UIHelper.FindVisualParent<WPFSubpaneHost>(verificationSubpane);
            // The controller is reached through the nearest WPFSubpaneHost above the subpane in
            // the visual tree, and the code is trimmed, so surrounding spaces are dropped before
            // storing.
            wpfSubpaneHost.ControllerMailInspector.StoreVerification(verificationSubpane.tbVericode.Text.Trim());
        }

        public static void CanExecuteStoreCodeCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            if (sender is ViewVerificationSubpane verificationSubpane)
            {
                // Length counts untrimmed text, so a box holding only spaces enables the command
                // even though the stored code would be empty; for any other sender CanExecute
                // keeps its default of false.
                e.CanExecute = verificationSubpane.tbVericode.Text.Length > 0;
            }
        }
    }
}
