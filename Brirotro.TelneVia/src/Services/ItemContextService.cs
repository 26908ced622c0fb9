/*
 * Collects the context needed for a reply to the currently selected mail: the sender and recipient
 * SMTP addresses, and then the server URI, full name and UI culture of the matching configured
 * account. UpdateInformation reads the mail item last handed over through SetLastSelectedMailItem,
 * so that call has to come first. When no account matches the recipient address, a configuration
 * wizard is shown and the lookup runs again. Update sets every value directly without any lookup,
 * and SetIsSingleSelection raises ItemResponseAbilityChanged for subscribers.
 */
namespace Brirotro.TelneVia.Services {
    using Custom.Helpers;
    using Custom.Main;
    using Microsoft.Office.Interop.Outlook;
    using Models.Main;
    using Models.Main.DataObjects;
    using NLog;
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net.Mail;
    using Utils;
    using Windows;

    internal class ItemContextService {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// May be null; UpdateInformation then leaves both addresses null and goes on to the
        /// account lookup.
        /// </summary>
        private MailItem _lastSelectedMailItem;
        private readonly PersistentDataModelUserSettings _persistentDataModelUserSettings;
        private bool _isSingleSelection;
        #region Properties

        internal Uri ServerUri { get; private set; }
        internal string FullName { get; private set; }
        internal string RecipientSmtpAddress { get; private set; }
        internal string SenderSmtpAddress { get; private set; }
        public CultureInfo CultureInfo { get; private set; }

        #endregion Properties

        internal void SetLastSelectedMailItem(MailItem mailItem) {
            _logger.Trace("Setting mail item reference after because mail context was switched...");
            _lastSelectedMailItem = mailItem;
        }

        /// <summary>
        /// The new value is stored and passed on in the event arguments, so subscribers receive the
        /// same flag.
        /// </summary>
        internal void SetIsSingleSelection(bool value) {
            _isSingleSelection = value;
            OnItemResponseAbilityChanged(new ItemContextEventArgs { IsSingleSelection = value });
        }

        public ItemContextService(PersistentDataModelUserSettings persistentDataModelUserSettings) {
            _persistentDataModelUserSettings = persistentDataModelUserSettings;
        }

        /// <summary>
        /// Resolves the sender first and then the recipient, because the recipient address is the
        /// key for the account lookup that follows.
        /// </summary>
        internal void UpdateInformation() {
            _logger.Debug("Updating ItemContextService...");

            // SenderSMTP address
            if (_lastSelectedMailItem?.SenderEmailAddress != null) {
                // A sender address that is not already valid SMTP is resolved through the Outlook
                // object model. If that also fails, an ArgumentException is thrown and propagates
                // to the caller.
                if (StringHelper.IsValidSmtpAddress(_lastSelectedMailItem.SenderEmailAddress)) {
                    SenderSmtpAddress = _lastSelectedMailItem.SenderEmailAddress;
                } else {
                    _logger.Debug($"'{_lastSelectedMailItem.SenderEmailAddress}' ist not a valid SMTP address. Trying to resolve via the Outlook Object Model...");
                    var smtpAddress = ResolveAddressHelper.GetSMTPAddressViaOutlookObjectModel(_lastSelectedMailItem.SenderEmailAddress);

                    if (StringHelper.IsValidSmtpAddress(smtpAddress)) {
                        SenderSmtpAddress = smtpAddress;
                    } else {
                        throw new ArgumentException($"The {nameof(_lastSelectedMailItem)} sender address '{_lastSelectedMailItem.SenderEmailAddress}' could could not be resolved.");
                    }
                }
            } else {
                _logger.Warn("Sender email address is null an can not be pre-filled.");
                SenderSmtpAddress = null;
            }

            // RecipientSMTP address
            var receiver = EmailDataHelper.GetRecipientFromMailItem(_lastSelectedMailItem);
            // A null receiver or an empty address both give a null RecipientSmtpAddress.
            if (!string.IsNullOrEmpty(receiver?.Address)) {
                RecipientSmtpAddress = receiver.Address;
            } else {
                _logger.Warn("Recipient email address could not be determined and will not be pre-filled.");
                RecipientSmtpAddress = null;
            }

            AccountSettingsObj settingsObj = null;
            if (_persistentDataModelUserSettings?.UserAccounts != null) {
                // Matching ignores case. With a null RecipientSmtpAddress, Equals returns false
                // for every account, so the lookup goes on to the wizard path.
                settingsObj = _persistentDataModelUserSettings.UserAccounts.FirstOrDefault(x => x.EMailAddress.Equals(RecipientSmtpAddress, StringComparison.OrdinalIgnoreCase));
            }

            if (settingsObj != null) {
                // new Uri throws if the stored server URL is null or malformed. The culture comes
                // from the global UI language setting, not from the account.
                ServerUri = new Uri(settingsObj.ServerUrl);
                FullName = settingsObj.FullName;
                CultureInfo = new CultureInfo(_persistentDataModelUserSettings.UILanguage);
                return;
            }

            _logger.Debug("Could not find user data in account list.");
            var showWizardResult = ShowWizard();
            // A null dialog result counts as success. Each rerun that still finds no account shows
            // the wizard again, and the loop only ends when an account matches or the wizard
            // returns false.
            if (showWizardResult ?? true) {
                _logger.Debug("Wizard windows was filled out by the user and trying to initiate reply mail again...");
                UpdateInformation();
            } else {
                _logger.Warn($"Could not determine the settings object for the given email address '{RecipientSmtpAddress}'. Server URL, sender name and UI culture could not be pre-filled or set.");
                // All three account-derived values are cleared so that no values from an earlier
                // mail remain.
                ServerUri = null;
                FullName = null;
                CultureInfo = null;
            }
        }

        /// <summary>
        /// The wizard is prefilled with the current recipient address. If it cannot be shown, the
        /// exception is logged and false is returned, which ends the retry loop in
        /// UpdateInformation.
        /// </summary>
        private bool? ShowWizard() {
            _logger.Info("Trying to show settings wizard...");
            try {
                var wizard = new WindowConfigurationWizard(RecipientSmtpAddress, new Models.Main.DataObjects.AccountSettingsObj
                {
                    EMailAddress = RecipientSmtpAddress
                }, null, null);
                return wizard.ShowDialog();
            } catch (System.Exception ex) {
                _logger.Warn(ex, "Could not show wizard windows.");
            }

            return false;
        }

        /// <summary>
        /// Overwrites all five values at once and bypasses the account lookup and wizard; new Uri
        /// throws on a null or malformed serverUri before any property has changed.
        /// </summary>
        internal void Update(string serverUri, string recipientName, string recipientSmtpAddress, string senderSmtpAddress, CultureInfo cultureInfo) {
            ServerUri = new Uri(serverUri);
            FullName = recipientName;
            RecipientSmtpAddress = recipientSmtpAddress;
            SenderSmtpAddress = senderSmtpAddress;
            CultureInfo = cultureInfo;
        }

        internal event EventHandler<ItemContextEventArgs> ItemResponseAbilityChanged;

        public virtual void OnItemResponseAbilityChanged(ItemContextEventArgs e) {
            // The null-conditional call skips raising the event when nobody has subscribed.
            ItemResponseAbilityChanged?.Invoke(this, e);
        }
    }

    internal class ItemContextEventArgs : EventArgs {
        public bool IsSingleSelection { get; set; }
    }
}
