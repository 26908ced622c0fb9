/*
 * Keeps the user-settings singleton's active account and its stored account list in step, matching
 * accounts by e-mail address without regard to case. SetCurrentAccountModel picks or creates the
 * active account. SaveCurrentAccountObjectToPersistentDataModel writes an account back into the
 * list and then persists all settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;

namespace Brirotro.TelneVia.Controllers.SettingsDialog
{
    internal class ControllerSettingsDialog
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sets the active user account for the given email address
        /// </summary>
        /// <param name="email">email to detect current Outlook profile.</param>
        public static void SetCurrentAccountModel(string email)
        {
            _logger.Info("Setting current account model (" + email + ")...");

            // Stays false when the list is empty or holds no matching address; in that case a
            // fresh account is created below.
            bool foundAccount = false;

            foreach (AccountSettingsObj account in PersistentDataModelUserSettings.Instance.UserAccounts)
            {
                if (account.EMailAddress.Equals(email, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Debug("Found existing account settings for '" + email + "'; setting as the active user account...");

                    // The active account is set to the result of Clone() rather than to the list
                    // entry itself; edits reach the list only through
                    // SaveCurrentAccountObjectToPersistentDataModel.
                    PersistentDataModelUserSettings.Instance.ActiveUserAccount = (AccountSettingsObj)account.Clone();
                    foundAccount = true;

                    break;
                }
            }

            if (!foundAccount)
            {
                _logger.Debug("Did not find existing account settings for '" + email + "'; creating new account settings and settings as active user account...");

                // The new account carries only the address and is not added to UserAccounts here;
                // it joins the list when it is saved.
                var currentAccountObj = new AccountSettingsObj();
                currentAccountObj.EMailAddress = email;

                PersistentDataModelUserSettings.Instance.ActiveUserAccount = currentAccountObj;
            }
        }

        /// <summary>
        /// Saves the account settings to the persistent data model
        /// </summary>
        /// <param name="currentObj">AccountSettingsObj.</param>
        public static void SaveCurrentAccountObjectToPersistentDataModel(AccountSettingsObj currentObj)
        {
            _logger.Info("Saving current account object to persist data model (" + currentObj.EMailAddress + ")...");

            bool foundAccount = false;
            // The singleton's collection is modified in place, so anything observing it sees the
            // replace or add.
            ObservableCollection<AccountSettingsObj> accountList = PersistentDataModelUserSettings.Instance.UserAccounts;
            for (int index = 0; index < accountList.Count; index++)
            {
                AccountSettingsObj account = accountList[index];
                if (account.EMailAddress.Equals(currentObj.EMailAddress, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.Debug("Found existing account settings for " + currentObj.EMailAddress + "; updating settings...");

                    // Replacing by index keeps the account's position in the list instead of
                    // appending a second entry for the same address.
                    accountList[index] = currentObj;
                    foundAccount = true;
                    break;
                }
            }
            if (!foundAccount)
            {
                _logger.Debug("Did not find existing account settings for " + currentObj.EMailAddress + "; adding as new account settings...");
                // An address not yet stored, compared without case, is appended at the end.
                accountList.Add(currentObj);
            }

            // persist
            ControllerSystemIOStatic.SaveSettings();
        }
    }
}
