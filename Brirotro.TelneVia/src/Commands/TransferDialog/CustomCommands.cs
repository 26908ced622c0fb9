using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.TransferDialog;
using Brirotro.TelneVia.Controllers.PasswordInput;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Windows;
using Cryptshare.API;

namespace Brirotro.TelneVia.Commands.TransferDialog
{
    class CustomCommands
    {

        #region ########## DEKLARATIONS ##########
        static WindowTransferDialog _winTransDia;

        // Create Commands
        private static readonly RoutedUICommand _add = new RoutedUICommand("Add", "AddCommand", typeof (CustomCommands));
        private static readonly RoutedUICommand _cancel = new RoutedUICommand("Cancel Dialog", "CancelCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _next = new RoutedUICommand("Go To Next", "NextCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _previous = new RoutedUICommand("Go To Previous", "PreviousCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _removeRecipient = new RoutedUICommand("Remove Recipient", "RemoveRecipientCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _startTransfer = new RoutedUICommand("Start Transfer", "StartTransferCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _removeAttachment = new RoutedUICommand("Remove Attachment", "RemoveAttachmentCommand", typeof(CustomCommands));      
        private static readonly RoutedUICommand _listBoxItemSelect = new RoutedUICommand("Select List Box Item", "ListBoxItemSelectCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _passwordMode = new RoutedUICommand("Password Mode", "PasswordModeCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _addNumber = new RoutedUICommand("Add Number", "AddNumberCommand", typeof(CustomCommands));
        private static readonly RoutedUICommand _removeNumber = new RoutedUICommand("Remove Number", "RemoveNumberCommand", typeof(CustomCommands));

        private static readonly RoutedUICommand _openAddressBook = new RoutedUICommand("Open Address Book", "OpenAddressBookCommand", typeof(CustomCommands));

		#endregion

		#region ########## COMMAND PASSWORDTYP_SELECTON ##########
		public static RoutedUICommand PasswordModeCommand
		{
			get
			{
				return _passwordMode;
			}
		}

		/// <summary>
		/// Stores the selected password mode and updates the visibility of the password inputs
		/// </summary>
		/// <param name="sender">The control which called the command</param>
		/// <param name="e">The custom event args</param>
		public static void ExecutePasswordModeCommand(object sender, ExecutedRoutedEventArgs e)
		{
            ControllerPasswordInputStatic.SetSelectionForLastSelectedUserSettings(e.Parameter as String);
		    ControllerPasswordInputStatic.SetInputVisibilities(sender as Views.TransferDialog.ViewTransferSettings, e.Parameter as String);
        }

		/// <summary>
		/// Checks if the command can be executed be the sender control
		/// </summary>
		/// <param name="sender">The control which called the command</param>
		/// <param name="e">The args to check if the command can be executed</param>
		public static void CanExecutePasswordModeCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion

		#region ########## COMMAND LIST BOX ITEM SELECT ##########

		/// <summary>
		/// Get the command property
		/// </summary>
		public static RoutedUICommand ListBoxItemSelectCommand
		{
			get
			{
				return _listBoxItemSelect;
			}
		}

		/// <summary>
        /// Changes the selection status of the current listbox
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The args</param>
		public static void ExecuteListBoxItemSelectCommand(object sender, ExecutedRoutedEventArgs e)
		{
			_winTransDia = (WindowTransferDialog)Window.GetWindow(sender as Control);
            if ((sender as ListBoxItem).DataContext is AttachmentObj)
            {
                _winTransDia.ControllerViewAttachments.ChangeItemSelectedStatus((sender as ListBoxItem).DataContext as AttachmentObj);
            }

            if ((sender as ListBoxItem).DataContext is RecipientObj)
            {
                _winTransDia.ControllerViewRecipients.ChangeItemSelectedStatus((sender as ListBoxItem).DataContext as RecipientObj);
            }
        }

		/// <summary>
		/// Checks if the command can be executed be the sender control
		/// </summary>
		/// <param name="sender">The sender control</param>
		/// <param name="e">The args to check if the command can be executed</param>
		public static void CanExecuteListBoxItemSelectCommand(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}


		#endregion

		#region ########## COMMAND REMOVE ATTACHMENT ##########

		/// <summary>
		/// Get the command property
		/// </summary>
		public static RoutedUICommand RemoveAttachmentCommand
		{
			get
			{
				return _removeAttachment;
			}
		}

		/// <summary>
		/// Removes an attachment from the list
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The args</param>
		public static void ExecuteRemoveAttachmentCommand(Object sender, ExecutedRoutedEventArgs e)
		{
			_winTransDia = (WindowTransferDialog)Window.GetWindow(sender as Control);
		   _winTransDia.ControllerViewAttachments.ChangeActiveStatus(((Button)sender).DataContext as AttachmentObj);
        }

		/// <summary>
		/// Checks if the command can be executed be the sender control
		/// </summary>
		/// <param name="sender">The sender control</param>
		/// <param name="e">The args to check if the command can be executed</param>
		public static void CanExecuteRemoveAttachmentCommand(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

        #endregion

        #region ########## COMMAND ADD ##########
        /// <summary>
        /// Get the command property
        /// </summary>
        public static RoutedUICommand AddCommand
        {
            get
            {
                return _add;
            }
        }

        /// <summary>
        /// Exectute the command to add a item to a list being called from the sender control
        /// </summary>
        /// <param name="sender">The control which called</param>
        /// <param name="e">The custom executed event args</param>
        public static void ExecuteAddCommand(Object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args to check if the command could be executed</param>
        public static void CanExecuteAddCommand(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
        }
        #endregion

        #region ########## COMMAND START TRANSFER ##########

		/// <summary>
		/// Get the command property
		/// </summary>
		public static RoutedUICommand StartTransferCommand
		{
			get
			{
				return _startTransfer;
			}
		}

		/// <summary>
		/// Starts the transfer being called from the sender control
		/// </summary>
		/// <param name="sender">The control which called</param>
		/// <param name="e">The custom executed event args</param>
		public static void ExecuteStartTransferCommand(Object sender, ExecutedRoutedEventArgs e)
		{
			_winTransDia = (WindowTransferDialog)Window.GetWindow(sender as Control);
			_winTransDia.StartTransfer();
		}

    
        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args to check if the command could be executed</param>
        public static void CanExecuteStartTransferCommand(Object sender, CanExecuteRoutedEventArgs e)
		{
			_winTransDia = (WindowTransferDialog)Window.GetWindow(sender as Control);
		    if (_winTransDia == null) return;

            // Check if we have a selection in smslist.
		    var smsWrapperList = _winTransDia.ControllerNavigationTransferDialog.ViewNumberSelection.ItemsControlDownload.DataContext as List<RecipientAddressBookEntryWrapperObj>;

            // Check, if there are empty fields without a checkbox checked. If there are emtpy fields with checked checkboxes, it's a valid entry.
            // An empty field with a checked checkbox means, that the address will not recieve a sms. But this doesn`t have to end in an error.
            var smsListValid = smsWrapperList == null || smsWrapperList.All(x => x.HasContent || !x.HasContent && !x.IsSelected) || 
                               !PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ForceSmsNumberSelection;

		    e.CanExecute = (_winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordFulfillRequirements && _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordsEqual
			|| _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordStateGeneratedPassword
			|| _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordStateNoPassword) && smsListValid;

		}
        #endregion

        #region ########## COMMAND REMOVE RECIPIENT ##########

		/// <summary>
		/// Get the command property
		/// </summary>
		public static RoutedUICommand RemoveRecipientCommand
		{
			get
			{
				return _removeRecipient;
			}
		}

		/// <summary>
		/// Removes the calling recipient id from the mail being called from the sender control
		/// </summary>
		/// <param name="sender">The control which called</param>
		/// <param name="e">The custom executed event args</param>
		public static void ExecuteRemoveRecipientCommand(Object sender, ExecutedRoutedEventArgs e)
		{
			_winTransDia = UIHelper.FindVisualParent<WindowTransferDialog>(sender as Button);
		    _winTransDia.ControllerViewRecipients.RemoveRecipient(((Button)sender).DataContext as RecipientObj);
		}

		/// <summary>
		/// Checks if the command can be executed be the sender control
		/// </summary>
		/// <param name="sender">The control which called the command</param>
		/// <param name="e">The custom event args to check if the command could be executed</param>
		public static void CanExecuteRemoveRecipientCommand(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion

		#region ########## COMMAND NEXT ##########

		/// <summary>
		/// Get the command property
		/// </summary>
        public static RoutedCommand NextCommand
        {
            get
            {
                return _next;
            }
        }

	    /// <summary>
		/// Goes to the net window being called from the sender control
		/// </summary>
		/// <param name="sender">The control which called</param>
		/// <param name="e">The custom executed event args</param>
		public static void ExecuteNextCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            _winTransDia = (WindowTransferDialog)Window.GetWindow(sender as Control);

            if (sender is Views.TransferDialog.ViewRecipients)
            {
                _winTransDia.ControllerViewRecipients.RemoveDeclinedRecipients();
            }

            if (sender is Views.TransferDialog.ViewAttachments)
            {
                _winTransDia.ControllerViewAttachments.AcceptAttachments();
            }

            if (sender is Views.TransferDialog.ViewTransferSettings)
            {
                _winTransDia.ControllerNavigationTransferDialog.NextPage();
            }

        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The control which called the command</param>
        /// <param name="e">The custom event args to check if the command could be executed</param>
	    public static void CanExecuteNextCommand(Object sender, CanExecuteRoutedEventArgs e)
	    {
            _winTransDia = (WindowTransferDialog)Window.GetWindow(sender as Control);
            if (_winTransDia == null) return;

	        e.CanExecute = (sender is Views.TransferDialog.ViewRecipients && _winTransDia.DynamicDataModelTransferDialog.AcceptedRecipientList.Count > 0) ||
	                       (sender is Views.TransferDialog.ViewAttachments &&
	                        _winTransDia.DynamicDataModelTransferDialog.CurrentTransferSize <=
	                        _winTransDia.DynamicDataModelTransferDialog.AllowedTransferSize) ||
	                       (sender is Views.TransferDialog.ViewTransferSettings &&
	                        (!_winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.tbQuickActivated.IsChecked.Value &&
	                         ((_winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordFulfillRequirements && _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordsEqual) ||
                              _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordStateGeneratedPassword ||
                              _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordStateNoPassword))) ||
                       (sender is Views.TransferDialog.ViewTransferSettings  && 
                        (_winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.tbQuickActivated.IsChecked.Value &&
                         (_winTransDia.DynamicDataModelTransferDialog.QuickConnectionUserStates.All(x => x.Value == QuickConnectionState.Undefined) &&
                              !_winTransDia.DynamicDataModelTransferDialog.PolicyRuleDto.RecoveryRequired))) ||
                       (sender is Views.TransferDialog.ViewTransferSettings &&
                        _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.tbQuickActivated.IsChecked.Value &&
                        !_winTransDia.DynamicDataModelTransferDialog.PolicyRuleDto.RecoveryRequired &&
                        ((_winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordFulfillRequirements && _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordsEqual) ||
                         _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordStateGeneratedPassword ||
                         _winTransDia.ControllerNavigationTransferDialog.ViewTransferSettings.DynamicDataModelPasswordInput.PasswordStateNoPassword));
        }
        #endregion
        #region ########## COMMAND PREVIOUS ##########
        /// <summary>
        /// Get the command property
        /// </summary>
        public static RoutedCommand PreviousCommand
        {
			get
			{
				return _previous;
			}
		}

		/// <summary>
		/// Goes to the previous window being called from the sender control
		/// </summary>
		/// <param name="sender">The control which called</param>
		/// <param name="e">The custom executed event args</param>
		public static void ExecutePreviousCommand(Object sender, ExecutedRoutedEventArgs e)
		{
            _winTransDia = (WindowTransferDialog)Window.GetWindow(sender as Control);
            _winTransDia.ControllerNavigationTransferDialog.PreviousPage();
		}

		/// <summary>
		/// Checks if the command can be executed be the sender control
		/// </summary>
		/// <param name="sender">The control which called the command</param>
		/// <param name="e">The custom event args to check if the command could be executed</param>
		public static void CanExecutePreviousCommand(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

        #endregion

        #region ########## COMMAND CANCEL ##########

        /// <summary>
        /// Get the command property
        /// </summary>
		public static RoutedUICommand CancelCommand
		{
			get
			{
				return _cancel;
			}
		}

		/// <summary>
		/// Closes the Dialog
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The args</param>
		public static void ExecuteCancelCommand(Object sender, ExecutedRoutedEventArgs e)
		{
            _winTransDia = (WindowTransferDialog)Window.GetWindow(sender as Control);
            _winTransDia.ControllerNavigationTransferDialog.CloseDialog();
		}

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The sender control</param>
        /// <param name="e">The args to check if the command can be executed</param>
        public static void CanExecuteCancelCommand(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        #endregion

        #region ########## COMMAND ADD NUMBERFIELD ##########

		/// <summary>
		/// Get the command property
		/// </summary>
		public static RoutedUICommand AddNumber
		{
			get
			{
				return _addNumber;
			}
		}

		/// <summary>
		/// Add a number entry to the recipient item
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The args</param>
		public static void ExecuteAddNumberCommand(Object sender, ExecutedRoutedEventArgs e)
		{
            RecipientNumberItem recipientContainer = UIHelper.FindVisualParent<RecipientNumberItem>(sender as UIElement);
			if (recipientContainer != null)
				ControllerViewNumberSelection.AddNumberField(recipientContainer);
		}

		/// <summary>
		/// Checks if the command can be executed be the sender control
		/// </summary>
		/// <param name="sender">The sender control</param>
		/// <param name="e">The args to check if the command can be executed</param>
		public static void CanExecuteAddNumberCommand(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		#endregion

		#region ########## COMMAND REMOVE NUMBERFIELD ##########

		/// <summary>
		/// Get the command property
		/// </summary>
		public static RoutedUICommand RemoveNumber
		{
			get
			{
				return _removeNumber;
			}
		}

		/// <summary>
		/// Removes a number entry from the recipient item
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The args</param>
		public static void ExecuteRemoveNumberCommand(Object sender, ExecutedRoutedEventArgs e)
		{
			RecipientNumberItem recipientContainer = UIHelper.FindVisualParent<RecipientNumberItem>(sender as UIElement);
			if (recipientContainer != null)
				ControllerViewNumberSelection.RemoveNumberField(recipientContainer, sender as NumberEntry);
		}

		/// <summary>
		/// Checks if the command can be executed be the sender control
		/// </summary>
		/// <param name="sender">The sender control</param>
		/// <param name="e">The args to check if the command can be executed</param>
		public static void CanExecuteRemoveNumberCommand(Object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion

		#region ########## COMMAND OPEN ADDRESS BOOK ##########

		/// <summary>
		/// Get the command property
		/// </summary>
		public static RoutedUICommand OpenAddressBook
		{
			get
			{
				return _openAddressBook;
			}
		}

        /// <summary>
        /// Opening a native Outlook addressbook.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The args</param>
        public static void ExecuteOpenAddressBookCommand(Object sender, ExecutedRoutedEventArgs e)
        {
            RecipientNumberItem recipientContainer = UIHelper.FindVisualParent<RecipientNumberItem>(sender as UIElement);
            if (recipientContainer != null)
            {
                var address = recipientContainer.DataContext as RecipientAddressBookEntryWrapperObj;
                if (address != null) ControllerViewNumberSelection.OpenOutlookAddressBook(address.SmtpAddress);
            }
        }

        /// <summary>
        /// Checks if the command can be executed be the sender control
        /// </summary>
        /// <param name="sender">The sender control</param>
        /// <param name="e">The args to check if the command can be executed</param>
        public static void CanExecuteOpenAddressBookCommand(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        #endregion
    }
}
