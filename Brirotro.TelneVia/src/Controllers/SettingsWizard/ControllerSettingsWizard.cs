using System;
using System.Windows.Controls;
using NLog;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Controllers.AttachmentManager;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Utils;
using Brirotro.TelneVia.Windows;
using Redemption;

namespace Brirotro.TelneVia.Controllers.SettingsWizard
{
    class ControllerSettingsWizard
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Requests necessary user data from exchange server.
        /// </summary>
        /// <param name="accSetObj">The account settings.</param>
        /// <param name="winConfWiz">The WinConfWiz.</param>
        public static void RequestCredentialsFromExchangeServer(AccountSettingsObj accSetObj, WindowConfigurationWizard winConfWiz)
        {
            _logger.Info("Requesting credentials form Exchange server for user '" + accSetObj.EMailAddress + "'...");
            Microsoft.Office.Interop.Outlook.AddressEntry entry = null;
            Microsoft.Office.Interop.Outlook.Account outlookAccount = null;
            RDOExchangeMailboxStore rdoExMailStore = null;
            try
            {
                // First try to get account for central configurations, then for the link with mail addresses
                _logger.Debug("Request credentials for {0} from Exchange Server START", accSetObj.EMailAddress);
                outlookAccount = RedemptionHelper.GetOutlookAccountBySmtpAddress(accSetObj.EMailAddress);

                rdoExMailStore = RedemptionHelper.GetRdoExchangeStoreBySmtpAddress(accSetObj.EMailAddress);

                if (outlookAccount == null && rdoExMailStore == null)
                {
                    _logger.Trace("No mailbox access for {0}, ignoring", accSetObj.EMailAddress);
                    //no account, fall back to the current account
                    accSetObj.ResponsibleOutlookAccountSMTP = EmailDataHelper.GetCurrentUserSmtpAddress(true);
                    outlookAccount = RedemptionHelper.GetOutlookAccountBySmtpAddress(accSetObj.ResponsibleOutlookAccountSMTP); //should never be null, but BETTER SAFE THAN SORRY!

                    //Even if we cannot read out the name and phone
                    accSetObj.FirstName = "";
                    accSetObj.LastName = "";
                    accSetObj.SenderPhone = "";
                }



                //outlook account has higher priority for this task, if just a .pst archive is defined, try to
                //get the data from there

                if (outlookAccount == null && rdoExMailStore != null)
                {
                    //setting up an rdo mailstore as user source
                    TryToUseStoresToGatherUserCredentials(accSetObj, rdoExMailStore);
                }
                else
                {
                    //setting up an outlook account as user source
                   SettingUpOutlookAccount(accSetObj, ref outlookAccount, ref entry);
                }

                // set unknown values to no value, to prevent the the values from showing up as "*"
                if (accSetObj.FirstName == "*") accSetObj.FirstName = "";
                if (accSetObj.LastName == "*") accSetObj.LastName = "";
                if (accSetObj.SenderPhone == "*") accSetObj.SenderPhone = "";

                _logger.Debug("Request credetials from Exchange Server STOP");
            }
            catch (Exception ex)
            {
                _logger.Warn(ex);
            }
            finally
            {
                // the following code was put into a finally to dispose the autmatically created com objects
                // further information: https://stackoverflow.com/questions/3851041/excel-interop-and-release-com-objects
                // note: The interop assembly should throw InvalidCastException if trying to release an rcw using ReleaseComObject that refers to a .NET RCW instead of a COM object
                // so the folder variable do not have to be checked (you could still check but currently this does not make sense, so no check is implemented) 
                if (outlookAccount != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(outlookAccount);
                if (entry != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(entry);
                if (rdoExMailStore != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoExMailStore);
            }
        }

        private static void SettingUpOutlookAccount(AccountSettingsObj accSetObj, ref Microsoft.Office.Interop.Outlook.Account olAcc, ref Microsoft.Office.Interop.Outlook.AddressEntry addrEntry)
        {
            _logger.Info("Found outlook account {0}, setting up...", accSetObj.EMailAddress);

            if (!AddinModule.CurrentInstance._isOutlook2007)
            {
                // This call can throw an exception if no email account is configured.
                var currentUser = olAcc?.CurrentUser;
                if (currentUser != null)
                {
                    addrEntry = currentUser.AddressEntry;
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(currentUser);
                }
                if (olAcc != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(olAcc);
                    olAcc = null;
                }

                // Check the type of address entry to see if this is an Exchange user
                if (addrEntry == null)
                {
                    addrEntry = AddinModule.CurrentInstance.OutlookApp.Application.Session.CurrentUser.AddressEntry;
                }

                if (addrEntry == null)
                {
                    return;
                }

                if (addrEntry.Type == "EX")
                {
                    //Using central address book instead of the GAL directly, because of the increased performance
                    Microsoft.Office.Interop.Outlook.ExchangeUser olUser = addrEntry.GetExchangeUser();
                    if (olUser != null)
                    {
                        TryToUseStoresToGatherUserCredentials(accSetObj, olUser);
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(olUser);
                    }
                }
            }
        }

        /// <summary>
        /// Try to use stores to gather user credentials.
        /// </summary>
        /// <param name="accSetObj">The acc set obj.</param>
        /// <param name="rdoExMailStore">The rdo ex mail store.</param>
        private static void TryToUseStoresToGatherUserCredentials(AccountSettingsObj accSetObj, RDOExchangeMailboxStore rdoExMailStore)
        {
            _logger.Trace("No mailbox access for {0}, falling back to MailboxStore values...", accSetObj.EMailAddress);
            if (accSetObj.FirstName == "*" && !string.IsNullOrEmpty(rdoExMailStore.Owner.FirstName))
            {
                accSetObj.FirstName = rdoExMailStore.Owner.FirstName;
            }
            if (accSetObj.LastName == "*" && !string.IsNullOrEmpty(rdoExMailStore.Owner.LastName))
            {
                accSetObj.LastName = rdoExMailStore.Owner.LastName;
            }
            if (accSetObj.SenderPhone == "*" && !string.IsNullOrEmpty(rdoExMailStore.Owner.BusinessTelephoneNumber))
            {
                accSetObj.SenderPhone = rdoExMailStore.Owner.BusinessTelephoneNumber;
            }
        }

        /// <summary>
        /// Try to use stores to gather user credentials.
        /// </summary>
        /// <param name="accSetObj">The acc set obj.</param>
        /// <param name="exchangeUser">The exchange user.</param>
        private static void TryToUseStoresToGatherUserCredentials(AccountSettingsObj accSetObj, Microsoft.Office.Interop.Outlook.ExchangeUser exchangeUser)
        {
            if (accSetObj.FirstName == "*" && !string.IsNullOrEmpty(exchangeUser.FirstName))
            {
                accSetObj.FirstName = exchangeUser.FirstName;
            }

            if (accSetObj.LastName == "*" && !string.IsNullOrEmpty(exchangeUser.LastName))
            {
                accSetObj.LastName = exchangeUser.LastName;
            }

            if (accSetObj.SenderPhone == "*" && !string.IsNullOrEmpty(exchangeUser.BusinessTelephoneNumber))
            {
                accSetObj.SenderPhone = exchangeUser.BusinessTelephoneNumber;
            }
        }

     

        /// <summary>
        /// Writes the settings from interface to persitent model.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <param name="url">The URL.</param>
        /// <param name="firstname">The firstname.</param>
        /// <param name="lastname">The lastname.</param>
        /// <param name="telephoneno">The telephoneno.</param>
        /// <param name="responsibleemailaddress">The responsibleemailaddress.</param>
        /// <param name="account">The account.</param>
        public static AccountSettingsObj WriteSettingsToPersitentModel(string email, string url, string firstname, string lastname, string telephoneno,
            string responsibleemailaddress, AccountSettingsObj account = null)
        {
            _logger.Info("Writing account settings for {0} to persistent model...", email);
            AccountSettingsObj currentAccount = null;
            if (account == null)
            {
                foreach (AccountSettingsObj tAcc in PersistentDataModelUserSettings.Instance.UserAccounts)
                {
                    if (tAcc.EMailAddress.Equals(email, StringComparison.OrdinalIgnoreCase))
                    {
                        _logger.Debug("Found {0} in PersistentModel", email);
                        currentAccount = tAcc;
                        break;
                    }
                }

                if (currentAccount == null)
                {
                    _logger.Debug("Creating {0} in PersistentModel", email);
                    currentAccount = new AccountSettingsObj();
                    PersistentDataModelUserSettings.Instance.UserAccounts.Add(currentAccount);
                }
            }
            else
            {
                currentAccount = account;
            }

            currentAccount.FirstName = firstname;
            currentAccount.LastName = lastname;
            currentAccount.ServerUrl = url;
            currentAccount.EMailAddress = email;
            currentAccount.SenderPhone = telephoneno;
            currentAccount.ResponsibleOutlookAccountSMTP = responsibleemailaddress;

            ControllerSystemIOStatic.SaveSettings();

            return currentAccount;
        }

        /// <summary>
        /// switches to the next tab in the tabControl
        /// </summary>
        /// <param name="tabCtrl"></param>
        public static void NextTab(TabControl tabCtrl)
        {
            _logger.Debug("Switching to next tab");
            if (tabCtrl.SelectedIndex < tabCtrl.Items.Count - 1)
            {
                tabCtrl.SelectedIndex += 1;
            }
        }

        /// <summary>
        /// switches to the previous tab in the tabControl
        /// </summary>
        /// <param name="tabCtrl"></param>
        public static void PreviousTab(TabControl tabCtrl)
        {
            _logger.Debug("Switching to previous tab");
            if (tabCtrl.SelectedIndex > 0)
            {
                tabCtrl.SelectedIndex -= 1;
            }
        }

        /// <summary>
        /// closes the given window
        /// </summary>
        /// <param name="winConWiz"></param>
        public static void Close(WindowConfigurationWizard winConWiz)
        {
            _logger.Debug("Closing settings window");
            winConWiz.DialogResult = true;
            winConWiz.Close();
            if(winConWiz.Form != null)
            {
                //continue sending
                if (winConWiz.Form.WPFSubPaneHost.IsVisible)
                {
                    ControllerMailInspectorStatic.CheckSequenceAgainWithoutHidePanel(winConWiz.FormsCollection, winConWiz.Form);
                }
                else
                {
                    ControllerMailInspectorStatic.SendWithCryptshareButtonPressed(winConWiz.FormsCollection, winConWiz.Form);
                }
            }
        }

        /// <summary>
        /// cancels the settings dialog
        /// </summary>
        /// <param name="winConWiz"></param>
        public static void Cancel(WindowConfigurationWizard winConWiz)
        {
            _logger.Debug("Setting changes were cancelled.");
            if (winConWiz != null)
            {
                winConWiz.DialogResult = false;
                winConWiz.Close();
            }
        }
    }
}
