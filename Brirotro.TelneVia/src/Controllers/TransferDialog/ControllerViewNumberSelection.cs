/*
 * Backs the recipient phone-number selection of the transfer dialog. ManageCheckBoxSelection keeps
 * the "mark all" check box and each entry's IsSelected flag in step. AddNumberField,
 * UpdateSelectedTelephoneNumber and SmartNumberSelection work together to preset a new NumberEntry
 * with the first listed number that is not yet chosen. They share SelectedTelephoneNumbers on the
 * wrapper view model, which is rebuilt from the panel's entries before each pick. Three regular
 * expressions normalize numbers so that differently formatted strings compare equal. The remaining
 * methods remove entries, open Outlook's contacts folder and apply the ForceSmsNumberSelection
 * user setting.
 */
namespace Brirotro.TelneVia.Controllers.TransferDialog
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Windows;
    using AddinExpress.OL;
    using NLog;
    using Brirotro.TelneVia.Custom.Helpers;
    using Brirotro.TelneVia.Custom.TransferDialog;
    using Brirotro.TelneVia.Models.Main;
    using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
    using Brirotro.TelneVia.Utils;
    using Brirotro.TelneVia.Views.TransferDialog;

    public class ControllerViewNumberSelection
    {
        /// <summary>
        /// Matches every character that is not a digit, not in the "+" to "." range, and not a
        /// slash, parenthesis, tab or space. For example, "+49 (30) 12a34" becomes "+49 (30) 1234".
        /// </summary>
        private const string MATCH_PHONE_NUMBER_PATTERN = "([^0-9+-./\\()\t ])";
        /// <summary>
        /// Removes any parenthesized part that contains a letter or digit; the match is greedy,
        /// running from the first "(" to the last ")". It also removes each single ".", "/", "\",
        /// "(", ")", tab or space but keeps "-", so "+49 (30) 1234-5" becomes "+491234-5".
        /// </summary>
        private const string MATCH_PHONE_NUMBER_CLEAN = @"(\(.*[a-zA-Z0-9].*\)|[./\\()\t ])";
        /// <summary>
        /// Keeps only digits and "+", so "+49 (30) 1234-5" becomes "+493012345".
        /// </summary>
        private const string MATCH_PHONE_NUMBER_FINAL_CLEAN = @"[^0-9+]";
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Links the check boxes in both directions. When the sender is a RecipientNumberItem,
        /// cbMarkAll is recomputed from the entries; when the sender is the ViewNumberSelection,
        /// its cbMarkAll state is copied onto every entry. Any other sender is ignored.
        /// </summary>
        public static void ManageCheckBoxSelection(object sender, RoutedEventArgs e)
        {
            if (sender is RecipientNumberItem)
            {
                var recipientNumberItem = sender as RecipientNumberItem;

                var numberSelectionView = UIHelper.FindVisualParent<ViewNumberSelection>(recipientNumberItem);
                if (numberSelectionView == null)
                {
                    return;
                }

                var entries = numberSelectionView.DataContext as List<RecipientAddressBookEntryWrapperObj>;
                if (entries != null)
                {
                    // All returns true for an empty list, so a view with no entries shows "mark
                    // all" as checked.
                    numberSelectionView.cbMarkAll.IsChecked = entries.All(x => x.IsSelected);
                }
            }
            else if (sender is ViewNumberSelection)
            {
                var numberSelectionView = sender as ViewNumberSelection;
                if (numberSelectionView == null)
                {
                    return;
                }

                var entries = numberSelectionView.DataContext as List<RecipientAddressBookEntryWrapperObj>;
                if (entries != null)
                {
                    foreach (var item in entries)
                    {
                        item.IsSelected = (bool)(numberSelectionView.cbMarkAll.IsChecked);
                    }
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// This method tries to select the next telephone number which is in the sourceList, but not in the selectedList.
        /// </summary>
        /// <param name="sourceList">The "ListOfTelephoneNumbers" list.</param>
        /// <param name="selectedList">The "selectedTelephoneNumber" list.</param>
        /// <returns></returns>
        public static int SmartNumberSelection(List<string> sourceList, List<string> selectedList)
        {
            _logger.Trace("Starting smart number selection...");
            // The copies mean the caller's lists are left unchanged by the cleaning below.
            var sourceListCleaned = new List<string>(sourceList);
            var selectedListCleaned = new List<string>(selectedList);

            // Clean lists
            sourceListCleaned = sourceListCleaned.Select(t => Regex.Replace(t, MATCH_PHONE_NUMBER_FINAL_CLEAN, "")).ToList();
            // Source numbers get the digits-and-plus clean, while selected numbers get the
            // separator clean. Numbers stored by UpdateSelectedTelephoneNumber already hold only
            // digits and "+", so this pass leaves them as they are.
            selectedListCleaned = selectedListCleaned.Select(t => Regex.Replace(t, MATCH_PHONE_NUMBER_CLEAN, "")).ToList();

            // Returns the first source index whose cleaned number is not among the selected ones.
            // Example: source "+49 30 111" and "+49 30 222" with selected "+4930111" clean to
            // "+4930111" and "+4930222", so the result is 1.
            for (var i = 0; i < sourceListCleaned.Count; i++)
            {
                if (!selectedListCleaned.Contains(sourceListCleaned[i]))
                {
                    return i;
                }
            }

            // Reached when every source number is already selected or the source list is empty.
            // The result, sourceList.Count + 1, lies past the last index; an empty source gives 1.
            return sourceList.Count + 1;
        }

        /// <summary>
        /// Appends one more NumberEntry of the additional-input style to the recipient's panel,
        /// preselecting the first number that is not yet chosen.
        /// </summary>
        public static void AddNumberField(RecipientNumberItem recipientNumberItem)
        {
            _logger.Trace("Starting to add number field...");

            var numberEntry = new NumberEntry();
            numberEntry.SetEntryStyle = NumberEntryStyle.AdditionalNumberInput;

            var viewModel = recipientNumberItem.DataContext as RecipientAddressBookEntryWrapperObj;
            if (viewModel != null)
            {
                // Rebuilds SelectedTelephoneNumbers from the entries already on the panel so that
                // the pick skips them. The new entry is added only afterwards, so it is not
                // counted.
                UpdateSelectedTelephoneNumber(recipientNumberItem);

                // Item2 of each tuple in ListOfTelephoneNumbers holds the number text that is
                // compared.
                int index = SmartNumberSelection(
                    viewModel.ListOfTelephoneNumbers.Select(x => x.Item2).ToList(),
                    viewModel.SelectedTelephoneNumbers);

                _logger.Trace($"Add number field {index}");
                numberEntry.cbNumberEntry.SelectedIndex = index;
            }

            // Without a view model the entry is still added, but it keeps its default selection.
            recipientNumberItem.StackPanelNumberEntry.Children.Add(numberEntry);
        }

        public static void RemoveNumberField(RecipientNumberItem recipientNumberItem, NumberEntry numberEntry)
        {
            try
            {
                // A failed removal is only logged as a warning; the panel then stays as it was.
                recipientNumberItem.StackPanelNumberEntry.Children.Remove(numberEntry);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Something went wrong when removing the NumberEntry.");
            }
        }

        /// <summary>
        /// smtpAddress is used only in the log message. The method displays the default Contacts
        /// folder of the MAPI namespace, and any failure is passed to
        /// ControllerExceptionsStatic.ProcessException.
        /// </summary>
        public static void OpenOutlookAddressBook(string smtpAddress)
        {
            _logger.Info("Opening outlook adress book for " + smtpAddress);

            Microsoft.Office.Interop.Outlook.NameSpace outlookNamespace = null;
            Microsoft.Office.Interop.Outlook.MAPIFolder addressBook = null;

            try
            {
                outlookNamespace = (AddinModule.CurrentInstance.OutlookApp as Microsoft.Office.Interop.Outlook.Application).GetNamespace("MAPI");
                addressBook = outlookNamespace.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);
                addressBook.Display();
            }
            catch (Exception ex)
            {
                Controllers.Main.ControllerExceptionsStatic.ProcessException(ex, null);
            }
            finally
            {
                // release objects as required
                if (addressBook != null)
                {
                    // The folder is released before the namespace it came from, the reverse of the
                    // order in which they were obtained.
                    Marshal.ReleaseComObject(addressBook);
                }

                if (outlookNamespace != null)
                {
                    Marshal.ReleaseComObject(outlookNamespace);
                }
            }
        }

        /// <summary>
        /// Clears SelectedTelephoneNumbers and refills it with one cleaned number for each
        /// NumberEntry child, in panel order. A null item or a missing view model leaves the list
        /// untouched.
        /// </summary>
        public static void UpdateSelectedTelephoneNumber(RecipientNumberItem recipientNumberItem)
        {
            if (recipientNumberItem == null)
            {
                return;
            }

            _logger.Debug($"Updating selected telephone number ({recipientNumberItem.firstNumberInputItem})...");

            var viewModel = recipientNumberItem.DataContext as RecipientAddressBookEntryWrapperObj;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SelectedTelephoneNumbers.Clear();

            foreach (var child in recipientNumberItem.StackPanelNumberEntry.Children)
            {
                var childNumberEntry = child as NumberEntry;
                if (childNumberEntry != null)
                {
                    // A picked combo item takes precedence. Its number is looked up in
                    // ListOfTelephoneNumbers by SelectedIndex, so the combo's items must be in the
                    // same order as that list. If nothing is picked or the picked number is empty,
                    // typed text is used; an entry with neither adds nothing.
                    if (childNumberEntry.cbNumberEntry.SelectedValue != null
                        && !string.IsNullOrEmpty(viewModel.ListOfTelephoneNumbers[childNumberEntry.cbNumberEntry.SelectedIndex].Item2))
                    {
                        // Stored with only digits and "+", which is the form SmartNumberSelection
                        // compares against.
                        viewModel.SelectedTelephoneNumbers.Add(Regex.Replace(viewModel.ListOfTelephoneNumbers[childNumberEntry.cbNumberEntry.SelectedIndex].Item2, MATCH_PHONE_NUMBER_FINAL_CLEAN, ""));
                    }
                    else if (!string.IsNullOrEmpty(childNumberEntry.cbNumberEntry.Text))
                    {
                        viewModel.SelectedTelephoneNumbers.Add(Regex.Replace(childNumberEntry.cbNumberEntry.Text, MATCH_PHONE_NUMBER_FINAL_CLEAN, ""));
                    }
                }
            }
        }

        /// <summary>
        /// Telephone numbers are escaped, because they are used in the sms messages.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static string EscapeForbiddenCharactersInNumber(string number)
        {
            // Unlike the other patterns, this one keeps spaces, parentheses and the other allowed
            // separators and removes only the remaining characters.
            return Regex.Replace(number, MATCH_PHONE_NUMBER_PATTERN, "");
        }

        internal static void InitiateNumberItem(RecipientNumberItem recipientNumberItem)
        {
            if (PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ForceSmsNumberSelection)
            {
                // With ForceSmsNumberSelection on, the first entry starts with nothing selected,
                // so the user has to choose a number. Otherwise its selection is left as it is.
                recipientNumberItem.firstNumberInputItem.cbNumberEntry.SelectedIndex = -1;
            }
        }

        internal static void InitiateNumberSelectionView(ViewNumberSelection numberSelectionView)
        {
            if (PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ForceSmsNumberSelection)
            {
                // The hint is only ever made visible here; when the setting is off its visibility
                // is left unchanged.
                numberSelectionView.HintForceNumberSelection.Visibility = Visibility.Visible;
            }
        }
    }
}
