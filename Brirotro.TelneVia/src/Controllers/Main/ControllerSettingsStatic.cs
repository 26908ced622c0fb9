/*
 * Keeps per-account add-on settings in the shared DynamicDataModelSettings singleton. It seeds
 * every account with default values, downloads option values from a server on a BackgroundWorker,
 * and merges them according to each option's restriction. It then copies the merged values into
 * the settings view's bind object and writes user edits back. The async loaders set
 * SettingsSyncIsBusy before starting their worker and clear it on completion, and
 * LoadServerSettingsAsync refuses to start while the flag is set.
 * GenerateDefaultSettingsForEachMailAccount has to run first, because the later steps index
 * SettingsList by address and key without checking. After each change,
 * CheckIfLoggingWasActivatedInSomeAccounts derives one global log level from all accounts.
 */
using Cryptshare.API;
using MethodTimeLogger;
using NLog;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Brirotro.TelneVia.Controllers.Main
{
    /// <summary>
    /// Static-only controller. Apart from the logger and the lock, all state it reads and writes
    /// lives in the DynamicDataModelSettings and PersistentDataModelUserSettings singletons.
    /// </summary>
    internal class ControllerSettingsStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Serializes the check-then-set of SettingsSyncIsBusy in LoadServerSettingsAsync. Without
        /// it, two callers could both see the flag as false and each start a worker on the same
        /// settings dictionaries.
        /// </summary>
        private static readonly object s_loadServerSettingsAsyncLock = new object();

        /// <summary>
        /// Runs at startup and returns before any download finishes. Defaults are seeded
        /// synchronously on the calling thread, and the per-account server merge runs on a worker.
        /// Callers learn that the sync has ended only through SettingsSyncIsBusy going back to
        /// false.
        /// </summary>
        public static void LoadServerSettingsOnStartupAsync()
        {
            log.Trace("Start to load settings on startup ...");


            // When there are no persisted user accounts, this worker is never started, so the
            // completed handler attached below never runs and the busy flag is never touched.
            BackgroundWorker worker = new BackgroundWorker();
            // Seeding comes before the worker starts, so the merge in ProcessSettingsHelper finds
            // an entry for every known setting key when it indexes SettingsList for an account.
            GenerateDefaultSettingsForEachMailAccount();

            if (PersistentDataModelUserSettings.Instance.UserAccounts.Count > 0)
            {
                // Startup asynchronuous Download of Cryptshare Addon options
                worker.DoWork += (sender, e) =>
                {
                    // Runs on the worker thread. ProcessSettings catches its own exceptions and
                    // returns false, so a failing account does not stop the loop. Here the
                    // returned value is discarded.
                    log.Trace("Start the background-worker to load settings ...");

                    foreach (AccountSettingsObj accountSettingsGroup in PersistentDataModelUserSettings.Instance.UserAccounts)
                    {
                        ProcessSettings(accountSettingsGroup);
                    }
                };

                // Set before the worker starts, so that LoadServerSettingsAsync calls made during
                // the startup merge see the flag and do nothing.
                DynamicDataModelSettings.Instance.SettingsSyncIsBusy = true;
                worker.RunWorkerAsync();
            }

            // Startup complete Download of Cryptshare Addon options
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Cancelled)
                {
                    log.Trace("Canceled the background-worker to load settings on startup!");
                }
                else if (e.Error != null)
                {
                    // Only exceptions that escape the loop itself land here; failures inside
                    // ProcessSettings are handled there and never reach e.Error.
                    log.Error(e.Error, "Failed to load settings on startup!");
                }
                else
                {
                    // The log level is recomputed only after a successful run, because merged
                    // server values may have changed an account's logLevel.
                    CheckIfLoggingWasActivatedInSomeAccounts();
                    log.Trace("Stopped the background-worker to load settings on startup.");
                }

                // Cleared in every branch, so a failed or cancelled startup sync does not block
                // later LoadServerSettingsAsync calls.
                DynamicDataModelSettings.Instance.SettingsSyncIsBusy = false;
            };

            // Logged as soon as the worker is queued, not when the background merge is done.
            log.Trace("Finished load settings on startup.");
        }

        /// <summary>
        /// Always called with 'accSettingsObj.EMailAddress' but first time when the plugin got installed it is called by 'null'.
        /// </summary>
        /// <param name="accSettingsObj"></param>
        public static void LoadServerSettingsAsync(AccountSettingsObj accSettingsObj, Action<bool> Callback = null)
        {
            // The busy check and the flag set happen under the same lock. If a sync is already
            // running, the call returns silently and Callback is never invoked, so code waiting on
            // the callback must allow for it not being called.
            lock (s_loadServerSettingsAsyncLock)
            {
                if (!DynamicDataModelSettings.Instance.SettingsSyncIsBusy)
                {

                    BackgroundWorker worker = new BackgroundWorker();
                    // Startup asynchronuous Download of Cryptshare Addon options
                    worker.DoWork += (sender, e) =>
                    {
                        // Shown while the merge runs and hidden again by
                        // OnCompletedWorkerForLoadServerSettings, whatever the outcome.
                        PersistentDataModelUserSettings.Instance.CircularProgressBarIsVisible = true;

                        // ProcessSettings turns exceptions into a false return, so a failed
                        // download usually arrives at the completed handler as Result false rather
                        // than as e.Error.
                        e.Result = ProcessSettings(accSettingsObj);
                    };

                    // Startup complete Download of Cryptshare Addon options
                    worker.RunWorkerCompleted += (sender, e) =>
                    {
                        OnCompletedWorkerForLoadServerSettings(accSettingsObj, Callback, e);
                    };
                    // Set inside the lock before the worker starts, so the flag is already true
                    // when another caller acquires the lock.
                    DynamicDataModelSettings.Instance.SettingsSyncIsBusy = true;
                    worker.RunWorkerAsync();

                }
            }
        }

        /// <summary>
        /// Completion handler for LoadServerSettingsAsync. Cancellation and error both report false
        /// to the callback. Success refreshes the view binding, recomputes the log level and passes
        /// on ProcessSettings' bool. The busy flag and the progress bar are reset at the end in all
        /// three cases.
        /// </summary>
        private static void OnCompletedWorkerForLoadServerSettings(AccountSettingsObj accSettingsObj, Action<bool> Callback,
            RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                log.Trace("Canceled background-worker to load server settings!");

                if (Callback != null)
                {
                    Callback(false);
                }
            }
            else if (e.Error != null)
            {
                log.Error(e.Error, "Failed to load server settings!");

                if (Callback != null)
                {
                    Callback(false);
                }
            }
            else
            {
                log.Trace("Finished background-worker to load server settings.");

                // Without an address there is no SettingsList entry to bind, so only the view
                // refresh is skipped; the log-level check and the callback still run.
                if (accSettingsObj.EMailAddress != null)
                {
                    ProcessBindObjectForSettingsView(accSettingsObj.EMailAddress);
                }

                CheckIfLoggingWasActivatedInSomeAccounts();

                if (Callback != null)
                {
                    // True also covers the cases where the account has no server URL or the server
                    // returned no options, because ProcessSettings returns true for both.
                    Callback((bool)e.Result);
                }
            }

            // Cleared only after the callback has run. A LoadServerSettingsAsync call made from
            // inside the callback still sees the flag as true and is ignored.
            DynamicDataModelSettings.Instance.SettingsSyncIsBusy = false;
            PersistentDataModelUserSettings.Instance.CircularProgressBarIsVisible = false;
        }

        /// <summary>
        /// Fetches the server options for one account through ControllerServerIOStatic and merges
        /// each setting that appears both in the defaults table and in the server's answer. It
        /// returns true unless an exception is thrown anywhere in the fetch or merge, in which case
        /// the exception goes to ControllerExceptionsStatic and it returns false.
        /// </summary>
        public static bool ProcessSettings(AccountSettingsObj accSettingsObj)
        {
            try
            {
                log.Info("Start to load process settings...");

                // Without a server URL nothing is fetched, the account keeps its current values,
                // and the method still reports success.
                if (accSettingsObj.ServerUrl != null)
                {
                    IDictionary<string, ServerOptionValue> serverSettings = ControllerServerIOStatic.GetClientSettingsFromServer
                        (ControllerServerIOStatic.GenerateClient(accSettingsObj));

                    // An empty server answer leaves every setting of the account unchanged.
                    if (serverSettings.Count > 0)
                    {
                        var defaultSettings = ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES;
                        // The loop runs over the defaults table rather than the server's keys, so
                        // server options unknown to the client are ignored. For example, of twenty
                        // options sent, only those whose names are default keys are merged.
                        foreach (string settingName in defaultSettings.Keys)
                        {
                            log.Trace("Server Settings Default Values: " + settingName);

                            ProcessSettingsHelper(serverSettings, accSettingsObj.EMailAddress, settingName);
                        }
                    }
                    else
                    {
                        log.Trace("Requested server settings have no values.");
                    }
                }
                else
                {
                    log.Trace("Failed to process server settings - Server url: {0} || Client store location: {1}",
                        accSettingsObj.ServerUrl, PersistentDataModelUserSettings.Instance.ClientStoreLocation);
                }

                log.Trace("Finished to load process settings.");
                return true;
            }
            catch (Exception e)
            {
                // Swallowing the exception here means worker callers see a false result instead of
                // an error in RunWorkerCompleted. Settings merged before the failure stay merged.
                ControllerExceptionsStatic.ProcessException(e, "Process Settings Exception");
                return false;
            }
        }


        /// <summary>
        /// Merges one server option into the account's entry in SettingsList, choosing between
        /// replacing the local value and keeping the user's edit.
        /// </summary>
        private static void ProcessSettingsHelper(IDictionary<string, ServerOptionValue> serverSettings, string accountSmtp, string settingName)
        {
            log.Trace("Started Process Setting Helper ...");

            // SettingsList is indexed with the lower-cased address from here on, so the account's
            // entry must exist under that exact key or the indexer throws.
            accountSmtp = accountSmtp.ToLower();

            // Options the server did not send keep their current local value, restriction and
            // type.
            if (!serverSettings.ContainsKey(settingName))
            {
                return;
            }

            // restriction type:
            // 0 - editable on client, 1 - readonly for client (is value from server), 2 - forbidden
            if ((serverSettings[settingName].Restriction != AddonOptionRestriction.None) ||
                DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].IsInitialValue)
            {
                // Reached when the server restricts the option (read-only or forbidden), or when
                // the local entry still holds its seeded default (IsInitialValue). In both cases
                // the server value may replace the local one outright.
                log.Trace(settingName + " is not editable.");

                // The server value is applied only when allowSettingsFromPropertyFiles is missing
                // or converts to false. When it is true, restricted and initial entries keep their
                // local values. A value that Convert.ToBoolean cannot parse throws, which ends the
                // merge for this account in ProcessSettings' catch.
                if (!serverSettings.ContainsKey("allowSettingsFromPropertyFiles") || Convert.ToBoolean(serverSettings["allowSettingsFromPropertyFiles"].Value) == false)
                {
                    log.Trace("Serversettings allowSettingsFromPropertyFiles is false. Check if server settings are valid...");
                    // When the server value is invalid, the check itself replaces the entry with
                    // the default, so nothing more is done here.
                    if (CheckIfServerSettingsIsValid(serverSettings, accountSmtp, settingName))
                    {
                        log.Trace("Server Settings are valid!");
                        DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].Value = serverSettings[settingName].Value;
                        DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].Restriction = serverSettings[settingName].Restriction;
                        DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].Type = serverSettings[settingName].Type;
                        // Clearing the marker records that the entry now comes from the server. On
                        // the next sync, an unrestricted option takes the else branch and the
                        // user's edits are no longer overwritten.
                        DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].IsInitialValue = false;
                    }
                }
            }
            else if (serverSettings[settingName].Restriction == AddonOptionRestriction.None)
            {
                // Only reached for an unrestricted server option whose local entry was already set
                // before. This keeps user edits unless the option was restricted locally.
                log.Trace(settingName + " is editable. Check if server settings are valid...");
                if (CheckIfServerSettingsIsValid(serverSettings, accountSmtp, settingName))
                {
                    log.Trace("Server Settings are valid!");
                    // check if on restricted _local mode you are typing on the field. It will prevent that
                    // current value is overwitten by the server value.
                    if (DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].Restriction != AddonOptionRestriction.None)
                    {
                        // The value is replaced only when the local entry was restricted. For
                        // example, an option that was Enforced last sync and is None now gets the
                        // server value once, and later syncs keep whatever the user types.
                        DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].Value = serverSettings[settingName].Value;
                    }
                    // Restriction and type always follow the server, even when the local value is
                    // kept.
                    DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].Restriction = serverSettings[settingName].Restriction;
                    DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].Type = serverSettings[settingName].Type;
                    DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName].IsInitialValue = false;
                }
            }
        }

        /// <summary>
        /// Treats a server option as valid when both the entry and its Value are non-null; an empty
        /// string passes. As a side effect, an invalid option replaces the account's whole entry
        /// with the default, including restriction, type and IsInitialValue, before it returns
        /// false.
        /// </summary>
        private static bool CheckIfServerSettingsIsValid(IDictionary<string, ServerOptionValue> serverSettings, string accountSmtp, string settingName)
        {
            if (serverSettings[settingName] != null && serverSettings[settingName].Value != null)
            {
                return true;
            }
            else
            {
                log.Warn("A received server value is not valid: {0}", settingName);
                log.Warn("Default value will be applied - Name: {0} || Value: {1} || Restriction: {2} || Type: {3}",
                    settingName,
                    ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES[settingName].Value,
                    ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES[settingName].Restriction,
                    ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES[settingName].Type);

                // Indexer assignment replaces the existing entry rather than adding one, so this
                // cannot fail on an existing key. The defaults table must contain settingName or
                // this throws.
                DynamicDataModelSettings.Instance.SettingsList[accountSmtp][settingName] = ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES[settingName];
                return false;
            }
        }

        /// <summary>
        /// Generate or complete the default server settings for each mail account in the
        /// settings list of DynamicDataModelSettings
        /// </summary>
        public static void GenerateDefaultSettingsForEachMailAccount(string newSmtp = null)
        {
            log.Trace("Started to generate default settings for each email account...");
            MethodTimeLogger.TimeLogger.RegisterMethod("");

            // When newSmtp is given, it is appended to this account list first, so the new address
            // is seeded in the same pass as the others.
            var availableOutlookAccounts = PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts;
            if (newSmtp != null)
                availableOutlookAccounts.Add(new AccountListObj(newSmtp));

            //append default settings for each account 
            foreach (AccountListObj account in availableOutlookAccounts)
            {
                // For a new account, create a default setting based on constants
                if (!(DynamicDataModelSettings.Instance.SettingsList.ContainsKey(account.AccountEmail)))
                {
                    // Entries are keyed by AccountEmail exactly as stored, without changing case.
                    log.Trace("Generate default settings for account: {0}", account.AccountEmail);

                    // Fourteen keys are seeded. Each must exist in SERVER_SETTINGS_DEFAULT_VALUES,
                    // or the indexer throws KeyNotFoundException, which this method does not
                    // catch.
                    SerializableDictionary<string, ServerOptionValue> settingsList = new SerializableDictionary<string, ServerOptionValue>();

                    settingsList.Add("automaticVerificationTimespan", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["automaticVerificationTimespan"]);
                    settingsList.Add("showPaperclipHint", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["showPaperclipHint"]);
                    settingsList.Add("showTermsOfUse", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["showTermsOfUse"]);
                    settingsList.Add("storePasswords", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["storePasswords"]);
                    settingsList.Add("uiLanguagePreset", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["uiLanguagePreset"]);
                    settingsList.Add("recipientLanguagePreset", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["recipientLanguagePreset"]);
                    settingsList.Add("logLevel", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["logLevel"]);
                    settingsList.Add("uploadHistoryGracePeriod", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["uploadHistoryGracePeriod"]);
                    settingsList.Add("keepIncomingAttachmentSizeMax", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["keepIncomingAttachmentSizeMax"]);
                    settingsList.Add("keepIncomingAttachmentSizePrompt", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["keepIncomingAttachmentSizePrompt"]);
                    settingsList.Add("keepOutgoingAttachmentSizeMax", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["keepOutgoingAttachmentSizeMax"]);
                    settingsList.Add("keepOutgoingAttachmentSizePrompt", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["keepOutgoingAttachmentSizePrompt"]);
                    settingsList.Add("allowSettingsFromPropertyFiles", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["allowSettingsFromPropertyFiles"]);
                    settingsList.Add("forceCryptshareAttachmentSizeMin", ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES["forceCryptshareAttachmentSizeMin"]);

                    /* Set a marker for every setting to every mail account. If an admin has only
                     * overwritten certain settings for a particular mail account, all other mail
                     * accounts should be reset to the default value to prevent unintentional
                     * inheritance of settings.
                     */
                    foreach (KeyValuePair<string, ServerOptionValue> setting in settingsList)
                    {
                        // ProcessSettingsHelper treats entries carrying this marker as replaceable
                        // by the server even when the server leaves the option unrestricted.
                        setting.Value.IsInitialValue = true;
                    }

                    DynamicDataModelSettings.Instance.SettingsList.Add(account.AccountEmail, settingsList);
                }
                else
                {
                    log.Trace("Default values available for {0}", account.AccountEmail);
                }

                // Also covers entries loaded from earlier data with fewer keys. For example, a
                // stored list of 12 against 14 defaults gets the two missing keys. The check is by
                // count only, and keys added here do not have IsInitialValue set by this method.
                if (DynamicDataModelSettings.Instance.SettingsList[account.AccountEmail].Count < ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES.Count)
                {
                    log.Trace("Some values are missing for {0} - Start to complete values by default ...", account.AccountEmail);

                    AddSettingsKeyToDynamicDataModel("automaticVerificationTimespan", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("showPaperclipHint", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("showTermsOfUse", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("storePasswords", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("uiLanguagePreset", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("recipientLanguagePreset", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("logLevel", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("uploadHistoryGracePeriod", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("keepIncomingAttachmentSizeMax", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("keepIncomingAttachmentSizePrompt", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("keepOutgoingAttachmentSizeMax", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("keepOutgoingAttachmentSizePrompt", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("allowSettingsFromPropertyFiles", account.AccountEmail);
                    AddSettingsKeyToDynamicDataModel("forceCryptshareAttachmentSizeMin", account.AccountEmail);
                    log.Trace("Some values were missing - Finished to complete values by default.");
                }
            }

            // Seeded or completed logLevel entries can change the effective global level, so it is
            // recomputed once after all accounts are done.
            CheckIfLoggingWasActivatedInSomeAccounts();

            MethodTimeLogger.TimeLogger.UnRegisterMethod("");
            log.Trace("Finished to generate default settings.");
        }

        /// <summary>
        /// Adds the default for keyName only when the account lacks it, leaving existing values
        /// untouched. The account must already be in SettingsList and the key in the defaults
        /// table, or an indexer throws.
        /// </summary>
        private static void AddSettingsKeyToDynamicDataModel(string keyName, string accountEmail)
        {
            if (!(DynamicDataModelSettings.Instance.SettingsList[accountEmail].ContainsKey(keyName)))
            {
                DynamicDataModelSettings.Instance.SettingsList[accountEmail].Add(keyName, ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES[keyName]);
            }
        }

        /// <summary>
        /// From the dynamic dates (selected mail account) in DynamicDataModel, the binding objet of
        /// SettingsTabModel is configured in order to set the client's settings.
        /// </summary>
        public static void ProcessBindObjectForSettingsView(string smtpAddress)
        {
            // Every setting follows the same pattern: read the typed value with GetDictValue,
            // derive a checkbox flag where there is one, then map the restriction to the UI.
            // Enforced means shown but disabled, Forbidden means hidden and disabled, and anything
            // else means editable. A missing account or key throws, and the catch leaves the bind
            // object partly updated.
            try
            {
                log.Trace("Started to process binding object for settings view...");


                //Main settings
                //SB
                DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespan = DynamicDataModelSettings.Instance.GetDictValue<int>(smtpAddress, "automaticVerificationTimespan");
                // A positive timespan turns the checkbox on: 0 gives false, 30 gives true.
                DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespanBool = DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespan > 0;

                // Enforced is the read-only case; the value stays visible so the user can see what
                // the server imposes.
                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["automaticVerificationTimespan"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespanIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespanIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["automaticVerificationTimespan"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespanIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespanIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespanIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespanIsVisible = true;
                }

                //SPH
                DynamicDataModelSettings.Instance.SettingsBindObj.ShowPaperclipHint = DynamicDataModelSettings.Instance.GetDictValue<bool>(smtpAddress, "showPaperclipHint");
                //IsOptionEditable = Forbidden, no paperclip hint
                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["showPaperclipHint"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowPaperclipHintIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowPaperclipHintIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["showPaperclipHint"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowPaperclipHintIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowPaperclipHintIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowPaperclipHintIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowPaperclipHintIsVisible = true;
                }

                //STOU
                DynamicDataModelSettings.Instance.SettingsBindObj.ShowTermsOfUse = DynamicDataModelSettings.Instance.GetDictValue<bool>(smtpAddress, "showTermsOfUse");
                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["showTermsOfUse"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowTermsOfUseIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowTermsOfUseIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["showTermsOfUse"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowTermsOfUseIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowTermsOfUseIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowTermsOfUseIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ShowTermsOfUseIsVisible = true;
                }

                //STP
                DynamicDataModelSettings.Instance.SettingsBindObj.StorePasswords = DynamicDataModelSettings.Instance.GetDictValue<bool>(smtpAddress, "storePasswords");
                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["storePasswords"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.StorePasswordsIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.StorePasswordsIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["storePasswords"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.StorePasswordsIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.StorePasswordsIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.StorePasswordsIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.StorePasswordsIsVisible = true;
                }

                //UiLang
                DynamicDataModelSettings.Instance.SettingsBindObj.UiLanguagePreset = DynamicDataModelSettings.Instance.GetDictValue<string>(smtpAddress, "uiLanguagePreset");
                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["uiLanguagePreset"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.UiLanguagePresetIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.UiLanguagePresetIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["uiLanguagePreset"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.UiLanguagePresetIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.UiLanguagePresetIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.UiLanguagePresetIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.UiLanguagePresetIsVisible = true;
                }

                //RecLang
                DynamicDataModelSettings.Instance.SettingsBindObj.RecipientLanguagePreset = DynamicDataModelSettings.Instance.GetDictValue<string>(smtpAddress, "recipientLanguagePreset");
                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["recipientLanguagePreset"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.RecipientLanguagePresetIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.RecipientLanguagePresetIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["recipientLanguagePreset"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.RecipientLanguagePresetIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.RecipientLanguagePresetIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.RecipientLanguagePresetIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.RecipientLanguagePresetIsVisible = true;
                }

                //LL
                DynamicDataModelSettings.Instance.SettingsBindObj.LogLevel = DynamicDataModelSettings.Instance.GetDictValue<int>(smtpAddress, "logLevel");
                // As with the timespan, any level above zero counts as logging switched on, and 0
                // switches it off.
                DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelBool = DynamicDataModelSettings.Instance.SettingsBindObj.LogLevel > 0;
                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["logLevel"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["logLevel"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelIsVisible = true;
                }


                //UHGP
                DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriod = DynamicDataModelSettings.Instance.GetDictValue<int>(smtpAddress, "uploadHistoryGracePeriod");
                // Zero or a negative grace period leaves the checkbox off.
                DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriodBool = DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriod > 0;

                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["uploadHistoryGracePeriod"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriodIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriodIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["uploadHistoryGracePeriod"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriodIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriodIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriodIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriodIsVisible = true;
                }

                //KIASM
                DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMax = DynamicDataModelSettings.Instance.GetDictValue<int>(smtpAddress, "keepIncomingAttachmentSizeMax");
                // The size fields use -1 as the off marker, so 0 still counts as on: -1 gives
                // false, and 0 or 5 give true.
                DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMaxBool = DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMax > -1;

                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["keepIncomingAttachmentSizeMax"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMaxIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMaxIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["keepIncomingAttachmentSizeMax"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMaxIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMaxIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMaxIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMaxIsVisible = true;
                }

                //KOASM
                DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMax = DynamicDataModelSettings.Instance.GetDictValue<int>(smtpAddress, "keepOutgoingAttachmentSizeMax");
                // Same -1 threshold as the incoming size limit.
                DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMaxBool = DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMax > -1;

                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["keepOutgoingAttachmentSizeMax"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["keepOutgoingAttachmentSizeMax"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMaxIsVisible = true;
                }

                //KIASP
                DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePrompt = DynamicDataModelSettings.Instance.GetDictValue<int>(smtpAddress, "keepIncomingAttachmentSizePrompt");
                // Same -1 threshold as the size limits above.
                DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePromptBool = DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePrompt > -1;

                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["keepIncomingAttachmentSizePrompt"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePromptIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePromptIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["keepIncomingAttachmentSizePrompt"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePromptIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePromptIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePromptIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePromptIsVisible = true;
                }

                //KOASP
                DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePrompt = DynamicDataModelSettings.Instance.GetDictValue<int>(smtpAddress, "keepOutgoingAttachmentSizePrompt");
                DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePromptBool = DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePrompt > -1;

                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["keepOutgoingAttachmentSizePrompt"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePromptIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePromptIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["keepOutgoingAttachmentSizePrompt"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePromptIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePromptIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePromptIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePromptIsVisible = true;
                }

                //FCASZM
                DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMin = DynamicDataModelSettings.Instance.GetDictValue<int>(smtpAddress, "forceCryptshareAttachmentSizeMin");
                // Same -1 threshold: a minimum of 0 keeps the checkbox on.
                DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMinBool = DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMin > -1;

                if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["forceCryptshareAttachmentSizeMin"].Restriction == AddonOptionRestriction.Enforced)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMinIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMinIsVisible = true;
                }
                else if (DynamicDataModelSettings.Instance.SettingsList[smtpAddress]["forceCryptshareAttachmentSizeMin"].Restriction == AddonOptionRestriction.Forbidden)
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMinIsEnabled = false;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMinIsVisible = false;
                }
                else
                {
                    DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMinIsEnabled = true;
                    DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMinIsVisible = true;
                }

                //allowSettingsFromPropertyFiles
                DynamicDataModelSettings.Instance.SettingsBindObj.AllowSettingsFromPropertyFiles = DynamicDataModelSettings.Instance.GetDictValue<bool>(smtpAddress, "allowSettingsFromPropertyFiles");

                // allowSettingsFromPropertyFiles is bound by value only; it gets no enabled or
                // visible flags.
                log.Trace("Finished to process binding object for settings view.");
            }
            catch (Exception e)
            {
                // Errors are only logged and not rethrown, so callers such as the completed
                // handler carry on with whatever was bound before the failure.
                log.Error(e, "Failed to process binding object for settings view!");
            }
        }

        /// <summary>
        /// Save to dynamic dats the setting changes from the setting view (per account)
        /// </summary>
        public static void SaveBindObject(string accountSmtp)
        {
            // Writes every bind-object value back to the account's entries as strings. Each write
            // goes through AddToDynamicModelSettingsList, so options the server restricts keep
            // their server values and the user's input for them is dropped.
            log.Trace("Start to save settings bind object...");
            log.Trace("Bind Smtp address: {0}", accountSmtp);

            try
            {
                // bool.ToString produces "True" or "False", and ints use their decimal form; this
                // is the string form that GetDictValue later reads back.
                AddToDynamicModelSettingsList(accountSmtp, "automaticVerificationTimespan", DynamicDataModelSettings.Instance.SettingsBindObj.AutomaticVerificationTimespan.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "showPaperclipHint", DynamicDataModelSettings.Instance.SettingsBindObj.ShowPaperclipHint.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "showTermsOfUse", DynamicDataModelSettings.Instance.SettingsBindObj.ShowTermsOfUse.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "storePasswords", DynamicDataModelSettings.Instance.SettingsBindObj.StorePasswords.ToString());
                // Language presets are stored as the bound strings, without conversion.
                AddToDynamicModelSettingsList(accountSmtp, "uiLanguagePreset", DynamicDataModelSettings.Instance.SettingsBindObj.UiLanguagePreset);
                AddToDynamicModelSettingsList(accountSmtp, "recipientLanguagePreset", DynamicDataModelSettings.Instance.SettingsBindObj.RecipientLanguagePreset);
                AddToDynamicModelSettingsList(accountSmtp, "logLevel", DynamicDataModelSettings.Instance.SettingsBindObj.LogLevel.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "uploadHistoryGracePeriod", DynamicDataModelSettings.Instance.SettingsBindObj.UploadHistoryGracePeriod.ToString());
                // A size of -1 with its checkbox ticked is saved as "0", so the option stays on:
                // ticked with -1 becomes "0", which binds back as on because 0 > -1. Unticked
                // keeps "-1", which stays off.
                AddToDynamicModelSettingsList(accountSmtp, "keepIncomingAttachmentSizeMax", (DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMax == -1 && DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMaxBool) ? "0" : DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizeMax.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "keepIncomingAttachmentSizePrompt", (DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePrompt == -1 && DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePromptBool) ? "0" : DynamicDataModelSettings.Instance.SettingsBindObj.KeepIncomingAttachmentSizePrompt.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "keepOutgoingAttachmentSizeMax", (DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMax == -1 && DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMaxBool) ? "0" : DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizeMax.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "keepOutgoingAttachmentSizePrompt", (DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePrompt == -1 && DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePromptBool) ? "0" : DynamicDataModelSettings.Instance.SettingsBindObj.KeepOutgoingAttachmentSizePrompt.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "allowSettingsFromPropertyFiles", DynamicDataModelSettings.Instance.SettingsBindObj.AllowSettingsFromPropertyFiles.ToString());
                AddToDynamicModelSettingsList(accountSmtp, "forceCryptshareAttachmentSizeMin", (DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMin == -1 && DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMinBool) ? "0" : DynamicDataModelSettings.Instance.SettingsBindObj.ForceCryptshareAttachmentSizeMin.ToString());

                // The user may have changed logLevel, so the global level is recomputed after
                // saving.
                CheckIfLoggingWasActivatedInSomeAccounts();
            }
            catch (NullReferenceException e)
            {
                // Only null references are caught here; a KeyNotFoundException for an unknown
                // account or key propagates to the caller.
                log.Error(e, "Failed to save settings bind object!");
            }

            log.Trace("Finished to save settings bind object.");
        }

        /// <summary>
        /// if restriction type: 0 - editable on client, save changed or not server settings in DynamicModelSettings
        /// </summary>
        /// <param name="accountSmtp"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private static void AddToDynamicModelSettingsList(string accountSmtp, string key, string value)
        {
            // Only unrestricted options accept client values. Enforced and Forbidden entries are
            // left as the server set them, and the call does nothing for them.
            if (DynamicDataModelSettings.Instance.SettingsList[accountSmtp][key].Restriction == AddonOptionRestriction.None)
            {
                DynamicDataModelSettings.Instance.SettingsList[accountSmtp][key].Value = value;
            }
        }

        // iternate over the user accounts and check if a log-level was set remote.
        // The first account with a log-level above zero sets the log-level in Nlog
        //
        // IMPORTANT:
        //
        // The logging will be done per account. But Nlog can only set one loglevel.
        public static void CheckIfLoggingWasActivatedInSomeAccounts()
        {
            // Scans accounts in the order SettingsList enumerates them and stops at the first
            // positive level. For example, accounts holding 0, 3 and 5 in that order give a global
            // level of 3.
            log.Trace("Started to check gloable log-level by each account...");

            foreach (var account in DynamicDataModelSettings.Instance.SettingsList)
            {
                int logLevel = DynamicDataModelSettings.Instance.GetDictValue<int>(account.Key, "logLevel");

                if (logLevel > 0)
                {
                    log.Trace("Found loglevel {0} in account {1}", logLevel, account.Key);

                    // The raw level is kept in GlobLogLevel and translated by MapLogLevel before
                    // NLog is configured.
                    DynamicDataModelSettings.Instance.GlobLogLevel = logLevel;
                    ControllerLoggingStatic.SetLogging(ControllerLoggingStatic.MapLogLevel(DynamicDataModelSettings.Instance.GlobLogLevel));
                    log.Trace("Finish to check gloable log-level by each account.");
                    return;
                }

            }

            // no  Logging is available
            DynamicDataModelSettings.Instance.GlobLogLevel = 0;
            // Reached when no account has a positive level, including when SettingsList is empty;
            // logging is then set from level 0.
            ControllerLoggingStatic.SetLogging(ControllerLoggingStatic.MapLogLevel(DynamicDataModelSettings.Instance.GlobLogLevel));
            log.Trace("Finished to check gloable log-level by each account. No log activation found after reveiving server settings");
        }

        /// <summary>
        /// Generate a ServerOptionValue (AOV) for ServerSettings. 
        /// </summary>
        /// <param name="restriction"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ServerOptionValue GenerateAOV(AddonOptionRestriction restriction, AddonOptionType type, string value)
        {
            // Builds a ServerOptionValue from its three parts. A null or empty value is rejected
            // with ArgumentNullException, even when it is only empty.
            log.Debug("Started to generate AOV...");

            try
            {
                if (String.IsNullOrEmpty(value)) { throw new ArgumentNullException(nameof(value)); }

                return new ServerOptionValue
                {
                    Restriction = restriction,
                    Type = type,
                    Value = value
                };
            }
            catch
            {
                // A bare throw rethrows the same exception with its stack trace intact, so callers
                // see the ArgumentNullException unchanged.
                throw;
            }
        }
    }
}
