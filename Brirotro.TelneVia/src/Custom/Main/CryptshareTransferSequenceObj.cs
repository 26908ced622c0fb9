/*
 * Runs one secure file transfer for the mail open in an Outlook inspector, from the recipient
 * policy check to the end of the upload. The constructor builds a Cryptshare client for the
 * account and asks the server for the recipient policy at once. It removes declined addresses,
 * fills the transfer dialog's data model and, if the SMS gateway feature is on, collects address
 * book entries for the accepted recipients. StartUpload runs later with the user's settings. It
 * saves the draft, assembles a Cryptshare Transfer, registers the upload in the shared transfer
 * manager lists and starts it without waiting. The upload callbacks then update TransUplInfObj,
 * handle files the server removed, start the notification emails and the SMS password delivery,
 * and release the Redemption mail object.
 */
using Cryptshare.API;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Brirotro.TelneVia.Controllers.AttachmentManager;
using Brirotro.TelneVia.Controllers.EmailClasssification;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Password;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Models.EmailClassification;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Views.AttachmentManager;
using Brirotro.TelneVia.Views.TransferDialog;
using Brirotro.TelneVia.Windows;
using Redemption;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Tomers.WPF.Localization;
using Action = System.Action;
using Exception = System.Exception;
using MessageBox = System.Windows.MessageBox;

namespace Brirotro.TelneVia.Custom.Main
{
    public class CryptshareTransferSequenceObj
    {
        private readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Connection to the server URL from the account settings. It is created once in the
        /// constructor and used only to build _client.
        /// </summary>
        private CS4OutlookConnection _connection;
        /// <summary>
        /// One client per transfer. The policy checks, password calls and the upload all use it.
        /// StartUpload also stores it in TransUplInfObj.ClientReference and in the shared
        /// ListOfUploadClients, so it stays reachable after StartUpload returns.
        /// </summary>
        private Cryptshare.API.Client _client;
        /// <summary>
        /// Stays null until StartUpload stores the settings view. The encrypted-message and
        /// password branches of StartUpload read their controls through it.
        /// </summary>
        private ViewTransferSettings _viewTransSettings;

        /// <summary>
        /// The dialog this sequence feeds. Every path that gives up (no recipients left, nothing to
        /// send, client store reset) closes it, and StartUpload closes it in its finally block.
        /// </summary>
        private WindowTransferDialog _winTransDia;

        private string _host;
        private string _senderName;
        private string _senderPhone;
        private string _senderEmail;
        /// <summary>
        /// Redemption wrapper for the mail, set in StartUpload. UploadCompleteCallback or
        /// UploadInterruptedCallback releases it as a COM object, whichever one the client calls.
        /// </summary>
        private RDOMail _rdoMail;

        /// <summary>
        /// Starts as the caller's AllRecipients list. CheckPolicyRequirements then replaces it with
        /// a lower-cased copy and removes declined addresses from that copy. From then on it holds
        /// only accepted addresses.
        /// </summary>
        private List<string> _recipients;
        /// <summary>
        /// The caller's object, not a copy. CheckPolicyRequirements removes declined addresses from
        /// its TO, CC and BCC lists in place. StartUpload and the notification email step later use
        /// those trimmed lists.
        /// </summary>
        private RecipientsTypeObj _recipientsTypeObj;

        /// <summary>
        /// Sum in bytes of the FileSize of every active attachment, built up in StartUpload. It is
        /// the denominator for overall progress and the source of the size-limit checks for keeping
        /// attachments in the sent item.
        /// </summary>
        private double _bytesTotal;
        /// <summary>
        /// Recomputed from scratch on every progress callback as the sum of BytesUploaded over all
        /// files, so late or repeated callbacks cannot inflate it.
        /// </summary>
        private double _bytesUploaded;

        private Inspector _inspector;
        private TransferSettingsObj _transSettingsObj;
        /// <summary>
        /// EntryID of the draft after StartUpload's second save. It is passed to the notification
        /// email step once the upload completes.
        /// </summary>
        private string _originalMailItemId;

        /// <summary>
        /// Subpane host of the inspector. The constructor takes WpfSubpaneHost from it. When the
        /// client store is reset, it is cast to a WinForms Form and closed.
        /// </summary>
        private InspectorSubpaneHost _form = null;

        /// <summary>
        /// Copied from the attachment manager model at the end of the constructor, after the policy
        /// check.
        /// </summary>
        public QuickRecoveryInformation RecoveryInformation { get; set; }
        public DynamicDataModelTransferDialog DynamicDataModelTransferDialog { get; }
        public Views.AttachmentManager.WPFSubpaneHost WpfSubpaneHost { get; }
        /// <summary>
        /// Single record of this upload, created with a new GUID string. The transfer manager list,
        /// the history file and every callback share this instance, so progress and error state set
        /// here appear in the transfer manager.
        /// </summary>
        public TransferUploadInfoObj TransUplInfObj { get; }
        /// <summary>
        /// Besides supplying sender data, it is the source for
        /// ControllerServerIOStatic.GenerateClient. That builds separate clients for quick
        /// connection states, verification, server time and error updates.
        /// </summary>
        public AccountSettingsObj AccSettingsObj { get; }

        /// <summary>
        /// Leaves everything except the logger unset. Of the instance methods, only
        /// CheckQuickRecoveryRequiredState and PrepareUrlMappings work without the fields.
        /// </summary>
        public CryptshareTransferSequenceObj() { }

        /// <summary>
        /// Order matters here: every field that CheckPolicyRequirements reads must be assigned
        /// before it runs. Construction blocks on server round trips, and it can close the dialog
        /// or show message boxes before the caller gets the instance back.
        /// </summary>
        public CryptshareTransferSequenceObj(
          AccountSettingsObj accSettingsObj,
          InspectorSubpaneHost form,
          DynamicDataModelTransferDialog dynamicDataModelTransferDialog,
          ObservableCollection<AttachmentObj> attachmentList,
          RecipientsTypeObj recipients,
          WindowTransferDialog winTransDia,
          TransferSettingsObj transSettingsObj,
          Inspector inspector,
          int port = 80,
          int timeout = 15000)
        {
            log.Trace("Stating/Inititiating of CryptshareTransferSequenceObj...");

            _form = form;
            _transSettingsObj = transSettingsObj;
            _winTransDia = winTransDia;
            _inspector = inspector;

            AccSettingsObj = accSettingsObj;
            DynamicDataModelTransferDialog = dynamicDataModelTransferDialog;

            // The spinner stays visible while the policy is requested. CheckPolicyRequirements
            // hides it only at the end of a successful run.
            DynamicDataModelTransferDialog.CircularProgressBarIsVisible = true;
            DynamicDataModelTransferDialog.Attachments = attachmentList;

            _host = accSettingsObj.ServerUrl;
            WpfSubpaneHost = form.WPFSubPaneHost;

            _senderName = accSettingsObj.FullName;
            _senderPhone = accSettingsObj.SenderPhone;
            _senderEmail = accSettingsObj.EMailAddress;

            // _recipients starts out aliasing AllRecipients. The ConvertAll call in
            // CheckPolicyRequirements creates a new list, so the removals made there do not change
            // AllRecipients.
            _recipients = recipients.AllRecipients;
            _recipientsTypeObj = recipients;

            _connection = new CS4OutlookConnection(new WebServiceUri(_host));
            // The client identity is the responsible Outlook account's SMTP address when one is
            // configured, and the account's own email address otherwise. The UI language sets the
            // client culture. The client store location from user settings holds the persisted
            // client data, with protection scoped to the current Windows user.
            _client = new Cryptshare.API.Client((string.IsNullOrEmpty(AccSettingsObj.ResponsibleOutlookAccountSMTP) ? _senderEmail : AccSettingsObj.ResponsibleOutlookAccountSMTP), CultureInfo.GetCultureInfo(PersistentDataModelUserSettings.Instance.UILanguage), _connection, PersistentDataModelUserSettings.Instance.ClientStoreLocation, ProtectionScope.CurrentUser);

            TransUplInfObj = new TransferUploadInfoObj(Guid.NewGuid().ToString());
            // Runs before the address book gathering. That way GatherRecipientAddressBookEntries
            // matches against the filtered, lower-cased recipient list and never creates entries
            // for declined addresses.
            CheckPolicyRequirements();

            // Address book entries carry the phone numbers that UploadCompleteCallback later uses
            // to send the password by SMS. Without the feature, the list stays empty and the SMS
            // step is skipped.
            if (PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ActivateSmsGatewayFeature)
            {
                GatherRecipientAddressBookEntries();
            }

            RecoveryInformation = WpfSubpaneHost.DynamicModelAttachmentManager.RecoveryInformation;
        }

        /// <summary>
        /// Makes a server round trip for the client's verification status and returns only its
        /// ActivationRequired flag. CheckPolicyRequirements stores that flag as RecoveryRequired on
        /// the policy wrapper.
        /// </summary>
        internal bool CheckQuickRecoveryRequiredState(Cryptshare.API.IClient client)
        {
            return client.CheckVerification().ActivationRequired;
        }

        /// <summary>
        /// Asks the server which recipients are allowed. It then splits them into accepted and
        /// declined lists on the dialog model, re-requests the policy for the accepted ones, and
        /// checks there is something to send. It also totals the attachment size and sets the quick
        /// connection states. If nothing can be sent it closes the dialog and returns; if the
        /// client store is rejected it restarts the send flow.
        /// </summary>
        private void CheckPolicyRequirements()
        {
            try
            {
                log.Trace("Start request policy from server...");

                _recipients = _recipients.ConvertAll(x => x.ToLower());
                Cryptshare.API.Policy policy = _client.RequestPolicy(_recipients.Distinct(StringComparer.CurrentCultureIgnoreCase).ToArray());

                log.Trace("Finished request policy from server.");
                // RecoveryRequired is set before the copy, and ObjectHelper.CopyProperties
                // receives the server policy as source and the wrapper as target. Classification
                // settings may then adjust the wrapper before the dialog model receives it.
                WrapperPolicyObj wrapper = new WrapperPolicyObj
                {
                    RecoveryRequired = CheckQuickRecoveryRequiredState(_client)
                };

                ObjectHelper.CopyProperties(policy, wrapper);
                if (ControllerEmailClassificationStatic.IsClassificationActiveForThisRun())
                    ControllerEmailClassificationStatic.RecorrectDynamicModelTransferDialogByClassificationSetting(wrapper, PersistentDataModelEmailClassification.Instance.SelectedClassification);
                DynamicDataModelTransferDialog.PolicyRuleDto = wrapper;

                //Classification-Stuff...
                if (_transSettingsObj.IsClassificationEnabled())
                {
                    log.Trace("Add white and blacklists for classification...");
                    List<string> failed = null;

                    if (wrapper.FailedEmailAddresses != null)
                    {
                        failed = new List<string>(wrapper.FailedEmailAddresses);
                    }
                    else
                    {
                        failed = new List<string>();
                    }

                    failed.AddRange(ControllerEmailClassificationStatic.GetFaildRecipients(this._recipients, _transSettingsObj.TransferClassification.RecipientWhiteList, _transSettingsObj.TransferClassification.RecipientBlackList));

                    wrapper.FailedEmailAddresses = failed.ToArray();
                }

                if (wrapper.FailedEmailAddresses != null && wrapper.FailedEmailAddresses.Count > 0)
                {
                    log.Trace("SMTP-addresses NOT accepted:");
                    foreach (string failedAddress in wrapper.FailedEmailAddresses)
                    {
                        log.Trace("{0}", failedAddress);
                        _recipients.RemoveAll(x => x.Equals(failedAddress, StringComparison.OrdinalIgnoreCase));
                    }
                    foreach (string declinedRecipient in wrapper.FailedEmailAddresses)
                    {
                        DynamicDataModelTransferDialog.DeclinedRecipientList.Add(new RecipientObj(declinedRecipient));
                        _recipientsTypeObj.RecipientsTO.RemoveAll(x => x.Equals(declinedRecipient, StringComparison.OrdinalIgnoreCase));
                        _recipientsTypeObj.RecipientsCC.RemoveAll(x => x.Equals(declinedRecipient, StringComparison.OrdinalIgnoreCase));
                        _recipientsTypeObj.RecipientsBCC.RemoveAll(x => x.Equals(declinedRecipient, StringComparison.OrdinalIgnoreCase));
                    }
                }
                // Whatever survived the removals is logged and shown as accepted.
                log.Trace("SMTP-addresses accepted:");
                foreach (string recipient in _recipients)
                {
                    log.Trace("{0}", recipient);
                    DynamicDataModelTransferDialog.AcceptedRecipientList.Add(new RecipientObj(recipient));
                }
                // The first policy was computed for the full recipient set. When some addresses
                // were declined but others remain, the policy is requested again for the remaining
                // ones only, and the wrapper is overwritten with that answer.
                if (_recipients.Count > 0 && wrapper.FailedEmailAddresses != null && wrapper.FailedEmailAddresses.Count > 0)
                {
                    policy = _client.RequestPolicy(_recipients.ToArray());
                    ObjectHelper.CopyProperties(policy, wrapper);

                    log.Trace("Finished request policy from server after clean declined recipients.");
                }
                else if (_recipients.Count <= 0)
                {
                    string declinedStr = "";
                    foreach (string failedAddress in wrapper.FailedEmailAddresses ?? new string[0])
                    {
                        declinedStr = declinedStr + "\n" + failedAddress;
                    }

                    log.Trace("Finished request policy from server after found no recipients.");
                    MessageBox.Show(LanguageDictionary.Current.Translate<string>("NoRecipientsLeftMsgBox", "Text") + "\n" + declinedStr, LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"), MessageBoxButton.OK, MessageBoxImage.Hand);

                    _winTransDia.Dispatcher.Invoke(() => _winTransDia.Close());

                    return;
                }

                // The server's flags are the defaults. When classification is active and a
                // classification is selected, each nullable classification flag that has a value
                // overrides the matching server flag.
                bool allowConfidentialMessage = wrapper.AllowConfidentialMessage;
                bool forceConfidentialMessage = wrapper.ForceConfidentialMessage;

                //Classification EncMsgChangeable and EncMsgForced
                if (ControllerEmailClassificationStatic.IsClassificationActiveForThisRun() &&
                     PersistentDataModelEmailClassification.Instance.SelectedClassification != null)
                {

                    if (PersistentDataModelEmailClassification.Instance.SelectedClassification.EncryptedMessageForcedChangeable != null)
                    {
                        allowConfidentialMessage = (bool)PersistentDataModelEmailClassification.Instance.SelectedClassification.EncryptedMessageForcedChangeable;
                    }

                    if (PersistentDataModelEmailClassification.Instance.SelectedClassification.EncryptedMessageForced != null)
                    {
                        forceConfidentialMessage = (bool)PersistentDataModelEmailClassification.Instance.SelectedClassification.EncryptedMessageForced;
                    }
                }

                // With no attachments, the only content could be a confidential message. If that
                // is neither allowed nor forced, the user is told and the dialog is closed on its
                // dispatcher.
                if (DynamicDataModelTransferDialog.Attachments.Count <= 0 && !allowConfidentialMessage && !forceConfidentialMessage)
                {
                    log.Trace("Finished request policy from server after found no attachments and .");
                    _winTransDia.Dispatcher.Invoke(() => {
                        System.Windows.MessageBox.Show(_winTransDia, LanguageDictionary.Current.Translate<string>("EncMsgCanNotBeForcedMsg", "Text"), LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"), MessageBoxButton.OK, MessageBoxImage.None);
                        _winTransDia.Close();
                    });
                    return;
                }

                // Adds each attachment's size in MB to CurrentTransferSize. For example, 5,242,880
                // bytes / 1024 / 1024 adds 5.0. Every attachment is marked active here, and
                // StartUpload uploads only active attachments.
                foreach (AttachmentObj attachmentObj in DynamicDataModelTransferDialog.Attachments)
                {
                    this.log.Trace("Start to calculate attachment size ...");
                    this.DynamicDataModelTransferDialog.CurrentTransferSize += attachmentObj.FileSize / 1024.0 / 1024.0;
                    this.log.Trace("Finished to calculate attachment size ({0} MB)", this.DynamicDataModelTransferDialog.CurrentTransferSize);
                    attachmentObj.IsActive = true;
                }
                // AllowedTransferSize is taken from the wrapper's TransferLimit. It is logged as
                // MB, so the dialog can compare it with CurrentTransferSize.
                if (policy != null)
                {
                    this.DynamicDataModelTransferDialog.AllowedTransferSize = wrapper.TransferLimit;
                    this.log.Trace("Max. transfer size allowed: {0} MB", this.DynamicDataModelTransferDialog.AllowedTransferSize);
                }
                // Quick states are set before the spinner is hidden, so the dialog shows them
                // together with the final policy.
                this.SetUserQuickConnectionState(wrapper);
                this.DynamicDataModelTransferDialog.CircularProgressBarIsVisible = false;
            }
            catch (CryptshareException ex)
            {
                if (ex.Code == 60)
                {
                    string path = Path.Combine(PersistentDataModelUserSettings.Instance.ClientStoreLocation, "client.store");
                    if (File.Exists(path))
                        File.Delete(path);

                    this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this._winTransDia.Close();
                        ((System.Windows.Forms.Form)_form).Close();

                        ControllerMailInspectorStatic.SendWithCryptshareButtonPressed(AddinModule.CurrentInstance.adxOlFormsCollection_mailInspector, null);
                    }));
                }
                else
                {
                    this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() => ControllerExceptionsStatic.ProcessException(ex, LanguageDictionary.Current.Translate<string>("ExceptionDescriptionCheckAcceptedAddresses", "Text"))));
                }
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "Failed to check policy requirements!");
                this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() => ControllerExceptionsStatic.ProcessException(ex, LanguageDictionary.Current.Translate<string>("ExceptionDescriptionCheckAcceptedAddresses", "Text"))));
            }
        }

        /// <summary>
        /// Does nothing when quick mode is off and the user cannot change it. Otherwise it queries
        /// each recipient's quick connection state with a freshly generated client.
        /// PureQuickTransfer is true only when every returned state is Established. An empty result
        /// also gives true, because All is true for an empty sequence.
        /// </summary>
        internal void SetUserQuickConnectionState(WrapperPolicyObj policy)
        {
            this.log.Trace("Start to set user quick connection state...");
            if (policy.QuickMode == QuickMode.Off && !policy.QuickModeChangeable)
                return;
            this.DynamicDataModelTransferDialog.QuickConnectionUserStates = ControllerServerIOStatic.CheckQuickConnectionStates(ControllerServerIOStatic.GenerateClient(this.AccSettingsObj), this._recipients);
            this.TransUplInfObj.PureQuickTransfer = this.DynamicDataModelTransferDialog.QuickConnectionUserStates.All(x => x.Value == QuickConnectionState.Established);
        }

        /// <summary>
        /// Finds, for each accepted recipient of the open mail, the address book names and phone
        /// numbers. It stores them in TransUplInfObj and publishes that list to the dialog model.
        /// On any failure it falls back to one bare entry per recipient, so later SMS mapping still
        /// sees every address.
        /// </summary>
        private void GatherRecipientAddressBookEntries()
        {
            log.Trace("Start to gather recipent adress book entires...");
            // The progress bar is shown and hidden through BeginInvoke. Both changes are queued on
            // the UI thread, and neither waits for the gathering to finish.
            WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() => {
                _winTransDia.cpBar.Visibility = Visibility.Visible;
            }));

            try
            {
                // Only mail items are inspected. For any other item, no entries are added, but the
                // empty list is still published to the dialog model.
                if (_inspector.CurrentItem is MailItem)
                {
                    // The helper returns pairs, and only their second element, the Outlook
                    // AddressEntry, is used.
                    foreach (AddressEntry addressEntry in EmailDataHelper.GetAllRecipientAddressEntriesFromOutlookMail(_inspector.CurrentItem as MailItem).Select(x => x.Item2).ToList())
                    {
                        RecipientAddressResult summary = ResolveAddressHelper.GetSummaryOfAllAddressBookEntriesBySmtpAddress(addressEntry);

                        // When no SMTP address was resolved, the entry's raw Address is used.
                        // Exchange-style entries may therefore fail to match any recipient and be
                        // skipped.
                        if (summary.SmtpAddress == null) summary.SmtpAddress = addressEntry.Address;
                        log.Trace("Found adress '" + summary.SmtpAddress + "'");

                        // Only recipients that passed the policy check, compared without regard to
                        // case, get an entry. Only the first first name and first last name are
                        // kept; missing names become empty strings. ListOfTelephoneNumbers stays
                        // null when the summary has no numbers.
                        if (_recipients.Any(x => x.Equals(summary.SmtpAddress, StringComparison.OrdinalIgnoreCase)))
                        {
                            RecipientAddressBookEntryWrapperObj recipientAddressObj = new RecipientAddressBookEntryWrapperObj()
                            {
                                SmtpAddress = summary.SmtpAddress,
                                FirstName = summary.ListFirstNames.Count > 0 ? summary.ListFirstNames[0] : "",
                                Name = summary.ListLastNames.Count > 0 ? summary.ListLastNames[0] : "",
                                ListOfTelephoneNumbers = summary.ListOfTelephoneNumbers?.ToList()
                            };

                            // Skips a second entry for the same SMTP address. This happens when an
                            // address appears in more than one of TO, CC and BCC.
                            if (!TransUplInfObj.RecipientListAddressBookEntries.Any(x => x.SmtpAddress.Equals(recipientAddressObj.SmtpAddress, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                TransUplInfObj.RecipientListAddressBookEntries.Add(recipientAddressObj);
                            }
                        }

                        // Each Outlook AddressEntry is a COM object and is released as soon as it
                        // has been processed.
                        if (addressEntry != null)
                        {
                            Marshal.ReleaseComObject(addressEntry);
                        }
                    }
                }

                _winTransDia.DynamicDataModelTransferDialog.RecipientListAddressBookEntryReference = TransUplInfObj.RecipientListAddressBookEntries;
            }
            catch (Exception exc)
            {
                log.Warn(exc);
                TransUplInfObj.RecipientListAddressBookEntries.Clear();
                foreach (string recipient in this._recipients)
                {
                    RecipientAddressBookEntryWrapperObj recipientAddressBookEntry = new RecipientAddressBookEntryWrapperObj();
                    recipientAddressBookEntry.SmtpAddress = recipient;
                    this.TransUplInfObj.RecipientListAddressBookEntries.Add(recipientAddressBookEntry);
                }
                this._winTransDia.DynamicDataModelTransferDialog.RecipientListAddressBookEntryReference = this.TransUplInfObj.RecipientListAddressBookEntries;
            }
            finally
            {
                this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() => this._winTransDia.cpBar.Visibility = Visibility.Collapsed));
            }
        }
        /// <summary>
        /// Makes two server calls: the password policy, then a generated password of exactly the
        /// policy's minimum length. For example, a minimum length of 12 yields a 12-character
        /// password.
        /// </summary>
        public string GetServerGeneratedPassword()
        {
            log.Trace("Started to fet server generated password ...");
            PasswordPolicy passwordPolicy = _client.RequestPasswordPolicy();
            log.Trace("Finished to get server generated password.");

            return _client.RequestGeneratedPassword(passwordPolicy.MinimumLength);
        }

        /// <summary>
        /// Passes the password to the server's password check and returns its result unchanged. The
        /// log records the result object, not the password.
        /// </summary>
        public PasswordCheckResult CheckPasswordSecurity(string password)
        {
            log.Trace("Started to check password security ...");
            PasswordCheckResult passwordCheckResult = _client.CheckPassword(password);
            log.Trace("Finished to check password security. ({0})", passwordCheckResult);

            return passwordCheckResult;
        }

        /// <summary>
        /// Fetches the server's password policy on each call; nothing is cached.
        /// </summary>
        public PasswordPolicy GetPasswordPolicy()
        {
            log.Trace("Started to get password policy ...");
            PasswordPolicy passwordPolicy = _client.RequestPasswordPolicy();
            log.Trace("Finished to get password policy.");

            return passwordPolicy;
        }
        /// <summary>
        /// Copies the settings view into _transSettingsObj, prepares and saves the draft, then
        /// builds and registers the transfer and starts the upload without waiting. The finally
        /// block runs even when the user answers No to a warning or the confidential message fails.
        /// It closes the dialog, closes the mail item with save and releases the COM objects.
        /// </summary>
        public void StartUpload(ObservableCollection<AttachmentObj> attachmentList, ObservableCollection<RecipientObj> recipientsList, ViewTransferSettings viewTransSettings)
        {
            log.Trace("Started start upload ...");
            // Quick verification is enabled on the server only when it is not already enabled and
            // the quick toggle is checked.
            if (!WpfSubpaneHost.DynamicModelAttachmentManager.IsVerificationQuickEnabled)
            {
                if (viewTransSettings.tbQuickActivated.IsChecked.Value)
                {
                    //The checkbox has been checked (this includes mandatory mode). GDPR relevant actions are required.
                    ControllerServerIOStatic.EnableVerificationForQuick(ControllerServerIOStatic.GenerateClient(AccSettingsObj));
                }
            }
            _viewTransSettings = viewTransSettings;
            // These casts require the date picker to have a date and the check boxes to have a
            // definite checked state. They run before the try block.
            _transSettingsObj.DateRetentionPeriod = (DateTime)_viewTransSettings.dpRetentionPeriod.SelectedDate;
            _transSettingsObj.RecipientLang = (string)_viewTransSettings.cbRecipientLanguage.SelectedValue;
            TransUplInfObj.RecipientLanguage = _transSettingsObj.RecipientLang;
            _transSettingsObj.EncryptMessage = (bool)this._viewTransSettings.cbEncryptMessage.IsChecked;
            _transSettingsObj.EncryptSubject = (bool)this._viewTransSettings.cbEncryptSubject.IsChecked;
            _transSettingsObj.NotifyAboutDownload = (bool)this._viewTransSettings.cbNotifyAboutDownload.IsChecked;

            if ((bool)this._viewTransSettings.cbShowAttachmentNames.IsChecked)
            {
                _transSettingsObj.ShowNameOfAttachments = true;
                this.TransUplInfObj.ShowFileNamesInNotificationEmail = true;
            }
            else
            {
                this._transSettingsObj.ShowNameOfAttachments = false;
                this.TransUplInfObj.ShowFileNamesInNotificationEmail = false;
            }
            this._transSettingsObj.ShowZipContent = (bool)this._viewTransSettings.cbShowZipContent.IsChecked;
            this._transSettingsObj.PasswordOption = PersistentDataModelUserSettings.Instance.LastTransferSettings.PasswordOption;
            // The SMS option counts unless the transfer is both a quick transfer and a pure quick
            // transfer. Example: QuickTransfer true but one recipient not Established makes
            // PureQuickTransfer false, so a checked SMS box is honoured.
            this._transSettingsObj.SendPasswordViaSmsGateway = (!this.TransUplInfObj.QuickTransfer || !this.TransUplInfObj.PureQuickTransfer) && (bool)this._viewTransSettings.viewPasswordInput.cbUseSmsGatewayGeneratedPassword.IsChecked;
            MailItem item = null;
            try
            {
                // The first save makes the item's current state persistent before its attachments
                // and cancel ID are read.
                item = this._inspector.CurrentItem as MailItem;
                item.Save();
                List<string> nonEmbeddedAttachmentNames;
                // Attachments still stored on the mail are listed one per line. Answering No
                // returns early, and the finally block still closes the dialog and the item.
                if ((nonEmbeddedAttachmentNames = EmailDataHelper.HasOutlookMailNonEmbeddedAttachments(item)).Count > 0)
                {
                    this.log.Trace("Attachment were not deleted! Show warning box and return.");
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (string attachmentName in nonEmbeddedAttachmentNames)
                        stringBuilder.Append(attachmentName + "\n");
                    if (MessageBox.Show(string.Format(LanguageDictionary.Current.Translate<string>("SomeAttachmentsWereNotDeletedMsg", "Text"), stringBuilder), LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                        return;
                }
                string cancelId;
                // A mail whose earlier upload was canceled carries that upload's ID. Only the
                // first upload with a matching UploadID is removed from the shared list, so the
                // new upload does not appear next to the old one.
                if ((cancelId = EmailDataHelper.GetCancelId(item.EntryID)) != null)
                {
                    this.log.Trace("EmailItem was canceled before (CancelID: " + cancelId + "). Remove from upload...");
                    for (int index = 0; index < DynamicDataModelTransferManagerList.Instance.ListOfUploads.Count; ++index)
                    {
                        var upload = DynamicDataModelTransferManagerList.Instance.ListOfUploads[index];
                        if (upload.UploadID == cancelId)
                        {
                            DynamicDataModelTransferManagerList.Instance.ListOfUploads.Remove(upload);
                            break;
                        }
                    }
                }
                this.TransUplInfObj.Subject = item.Subject ?? "";
                this.TransUplInfObj.AttachmentList = attachmentList;
                // FolderPath is taken from the first attachment whose path contains the temp
                // folder marker. If no attachment matches, FolderPath keeps its previous value.
                foreach (AttachmentObj attachmentObj in attachmentList)
                {
                    if (attachmentObj.FilePath.Contains("CS4O-Temp"))
                    {
                        this.TransUplInfObj.FolderPath = Path.GetDirectoryName(attachmentObj.FilePath);
                        break;
                    }
                }
                this._rdoMail = RedemptionHelper.GetRDOmailFromOutlookMail(item, null);
                this.log.Debug("Checking for delegate usage...");
                string senderAddress;
                // A sent-on-behalf address takes precedence as the sender. Only when there is none
                // is the mail's own sender SMTP address used.
                if (string.IsNullOrEmpty(senderAddress = EmailDataHelper.ExtractSentOnBehalfSmtpAddress(this._rdoMail)))
                {
                    this.log.Debug("Checking for sender email address, because there was no delegate user found...");
                    senderAddress = EmailDataHelper.ExtractSenderSmtpAddress(item);
                }
                // For delegate mails, the delegation sender name comes from the sending account's
                // current user. A fixed text replaces it when that chain yields null, and a
                // warning is logged.
                if (!string.IsNullOrEmpty(item.SentOnBehalfOfName))
                {
                    this.TransUplInfObj.DelegationMailboxSenderName = item.SendUsingAccount?.CurrentUser?.Name ?? "Could not be determined.";
                    if (item.SendUsingAccount?.CurrentUser?.Name == null)
                    {
                        this.log.Warn("The delegation mailbox sender name could not be determined, because the SendUsingAccount was null. This can be caused by opening a delegate mail from draft.");
                    }
                }
                this.TransUplInfObj.RecipientsTO = this._recipientsTypeObj.RecipientsTO;
                this.TransUplInfObj.RecipientsCC = this._recipientsTypeObj.RecipientsCC;
                this.TransUplInfObj.RecipientsBCC = this._recipientsTypeObj.RecipientsBCC;
                _ = this._rdoMail.Recipients;
                // Saved again so the EntryID recorded as the draft and original ID matches the
                // stored item. The notification step and ListOfUploadClients rely on that ID.
                item.Save();
                this.TransUplInfObj.DraftMessageEntryID = item.EntryID;
                this._originalMailItemId = item.EntryID;
                if (string.IsNullOrEmpty(this._rdoMail.SenderEmailAddress))
                    this._rdoMail.SenderEmailAddress = senderAddress;
                // When the extracted address is not a valid SMTP address, the account's configured
                // email is used as sender instead.
                if (senderAddress.IsValidSmtpAddress())
                    this.TransUplInfObj.SenderSmtpAddress = senderAddress;
                else
                    this.TransUplInfObj.SenderSmtpAddress = this._senderEmail;
                this.TransUplInfObj.SentOnBehalfSmtpAddress = EmailDataHelper.ExtractSentOnBehalfSmtpAddress(this._rdoMail);
                this.log.Trace("Sender SMTP address: {0}", senderAddress);
                this.log.Trace("Encrypted message activated: {0}", this._transSettingsObj.EncryptMessage);
                // For an encrypted message, a confidential message is built in the sender's Drafts
                // folder and saved to a temp file as EML. The file is added to attachmentList
                // before the upload file list is built, and the draft copy is deleted. The
                // delegation type is None unless a sent-on-behalf address exists; then the account
                // setting applies, defaulting to SendOnBehalfOf. Any failure shows an error and
                // abandons the upload.
                if (this._transSettingsObj.EncryptMessage)
                {
                    try
                    {
                        DelegationType type = DelegationType.None;
                        if (!string.IsNullOrEmpty(this.TransUplInfObj.SentOnBehalfSmtpAddress))
                        {
                            type = this.AccSettingsObj.SendOnBehalfDelegationType ?? DelegationType.SendOnBehalfOf;
                        }
                        RDOMail rdoMail = ConfidentialMessageHelper.CreateConfidentialMessage(RedemptionHelper.GetDefaultFolderFromSmtpAddress(senderAddress, rdoDefaultFolders.olFolderDrafts), this._rdoMail, type, this.TransUplInfObj, this._transSettingsObj, attachmentList, PersistentDataModelUserSettings.Instance.UserAccounts);
                        attachmentList.Add(new AttachmentObj(RedemptionHelper.SaveEmlToTemp(rdoMail, this._transSettingsObj)));
                        RedemptionHelper.DeleteMailItem(rdoMail.EntryID);
                    }
                    catch (Exception ex)
                    {
                        ControllerExceptionsStatic.ProcessException(ex, "Something went wrong while trying to create the encrypted message.");
                        return;
                    }
                }
                this.WpfSubpaneHost.DynamicModelAttachmentManager.IsSent = true;
                // Addresses are deduplicated with a case-sensitive Contains, keeping the dialog's
                // order.
                List<string> recipientAddresses = new List<string>();
                foreach (RecipientObj recipient in recipientsList)
                {
                    if (!recipientAddresses.Contains(recipient.EmailAddress))
                        recipientAddresses.Add(recipient.EmailAddress);
                }
                this.log.Trace("Start to active attachment list ...");
                List<string> filePaths = new List<string>();
                // Only active attachments are uploaded. Each is inserted at the front of FileList
                // and registered in FileListUpdate under its file name;
                // UploadProgressChangedCallback uses that name to find the entry. _bytesTotal
                // grows by each file's size.
                foreach (AttachmentObj attachment in attachmentList)
                {
                    if (attachment.IsActive)
                    {
                        TransferUploadFileInfoObj fileInfoObj = new TransferUploadFileInfoObj(attachment.FileName, attachment.FileName, attachment.FileSize);
                        this.TransUplInfObj.FileList.Insert(0, fileInfoObj);
                        this.TransUplInfObj.FileListUpdate.Add(attachment.FileName, fileInfoObj);
                        this._bytesTotal += attachment.FileSize;
                        this.log.Trace("{0}", attachment.FilePath);
                        filePaths.Add(attachment.FilePath);
                    }
                }
                // Both limits are read per sender account in MB, and -1 disables a limit. Example:
                // 52,428,800 bytes is 50.0 MB. With a maximum of 40, the attachments are dropped
                // from the sent item. With a maximum of 100 and a prompt limit of 20, the user is
                // asked instead, and No drops them.
                int promptSizeMb = DynamicDataModelSettings.Instance.GetDictValue<int>(this._senderEmail, "keepOutgoingAttachmentSizePrompt");
                int maxSizeMb = DynamicDataModelSettings.Instance.GetDictValue<int>(this._senderEmail, "keepOutgoingAttachmentSizeMax");
                this._transSettingsObj.AddAttachmentToSentItem = true;
                if (maxSizeMb != -1)
                {
                    double attachmentSizeMb = this._bytesTotal / 1024.0 / 1024.0;
                    if (maxSizeMb < attachmentSizeMb)
                    {
                        this.log.Trace(string.Format("Attachments are to big ({0} MB). Skip attachements...", attachmentSizeMb));
                        if (!PersistentDataModelUserSettings.Instance.SuppressSentSizeWarning)
                            MessageBox.Show(string.Format(LanguageDictionary.Current.Translate<string>("AttachmentManagerImportOversize", "Text"), attachmentSizeMb.ToString("0.0"), maxSizeMb.ToString("0.0")), LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        this._transSettingsObj.AddAttachmentToSentItem = false;
                    }
                    else if (promptSizeMb != -1 && promptSizeMb < attachmentSizeMb)
                    {
                        this.log.Trace(string.Format("Attachments are bigger then promt size (promtSize: {0} MB | size: {1} MB). Skip attachements...", promptSizeMb, attachmentSizeMb));
                        if (MessageBox.Show(string.Format(LanguageDictionary.Current.Translate<string>("AttachmentManagerImportPromtsize", "Text"), attachmentSizeMb.ToString("0.0")), LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                            this._transSettingsObj.AddAttachmentToSentItem = false;
                    }
                }
                else if (promptSizeMb != -1)
                {
                    double attachmentSizeMb = this._bytesTotal / 1024.0 / 1024.0;
                    if (promptSizeMb < attachmentSizeMb)
                    {
                        this.log.Trace(string.Format("Attachments are bigger then promt size (promtSize: {0} MB | size: {1} MB). Skip attachements...", promptSizeMb, attachmentSizeMb));
                        if (MessageBox.Show(string.Format(LanguageDictionary.Current.Translate<string>("AttachmentManagerImportPromtsize", "Text"), attachmentSizeMb.ToString("0.0")), LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                            this._transSettingsObj.AddAttachmentToSentItem = false;
                    }
                }
                this.log.Trace("Add attachment to sent item: {0}", this._transSettingsObj.AddAttachmentToSentItem);
                this.log.Trace("Started to show transfermanager ...");
                // The upload goes to the top of the transfer manager list before the transfer
                // starts, so progress callbacks update an item that is already visible.
                ControllerTransferManagerStatic.ShowTransManager(1, false);
                this.log.Trace("Finished to show transfermanager.");
                this.log.Trace("Started to add upload item to list of uploads ...");
                DynamicDataModelTransferManagerList.Instance.ListOfUploads.Insert(0, this.TransUplInfObj);
                this.log.Trace("Finished to add upload item to list of uploads.");
                this.TransUplInfObj.SentDateStart = DateTime.Now;
                this.log.Trace("Sent date: {0}", this.TransUplInfObj.SentDateStart);
                this.TransUplInfObj.InProgress = true;
                this.TransUplInfObj.AvailableToDate = this._transSettingsObj.DateRetentionPeriod;
                this.TransUplInfObj.ClientReference = this._client;
                this.TransUplInfObj.ServerUrl = this._client.ServerUrl;
                // Starts as the opposite of the account's storePasswords setting. The no-password
                // branch below may set it again.
                this.TransUplInfObj.TransferPasswordIsNotLogged = !DynamicDataModelSettings.Instance.GetDictValue<bool>(this._senderEmail, "storePasswords");
                Cryptshare.API.Transfer transfer = new Cryptshare.API.Transfer();
                this.log.Trace("Sender name: {0}", this._senderName);
                this.log.Trace("Sender phone: {0}", this._senderPhone);
                this.log.Trace("Notify about download: {0}", this._transSettingsObj.NotifyAboutDownload);
                this.log.Trace("Expiration date: {0}", this._transSettingsObj.DateRetentionPeriod);
                this.log.Trace("Recipient language: {0}", this._transSettingsObj.RecipientLang);
                this.log.Trace("Show name of attachments: {0}", this._transSettingsObj.ShowNameOfAttachments);
                this.log.Trace("Show zip content: {0}", this._transSettingsObj.ShowZipContent);
                this.log.Trace("Password mode: {0}", this._transSettingsObj.PasswordOption.ToString());
                // Every recipient receives the same quick flag, from the quick toggle. It is
                // recorded both on the upload record and on the Cryptshare recipient.
                IList<Cryptshare.API.Recipient> recipients = new List<Cryptshare.API.Recipient>();
                foreach (string recipientAddress in recipientAddresses)
                {
                    this.TransUplInfObj.QuickEnabledRecipients.Add(recipientAddress, (bool)viewTransSettings.tbQuickActivated.IsChecked);
                    recipients.Add(new Cryptshare.API.Recipient(recipientAddress, (bool)viewTransSettings.tbQuickActivated.IsChecked));
                }
                transfer.Recipients = recipients;
                transfer.SenderName = this._senderName;
                transfer.SenderPhone = this._senderPhone;
                transfer.InformAboutDownload = this._transSettingsObj.NotifyAboutDownload;
                transfer.Files = filePaths;
                transfer.RecipientLanguage = CultureInfo.CreateSpecificCulture(this._transSettingsObj.RecipientLang);
                // With SendEmails off, the server does not send notifications.
                // UploadCompleteCallback starts them through EmailFactory once the upload
                // completes.
                transfer.SendEmails = false;
                transfer.ShowFilenames = this._transSettingsObj.ShowNameOfAttachments;
                ApplyClassificationLogDetailsAndHeader(transfer, item);
                // The chosen retention date is passed to TimeHelper with the server time and the
                // local time, so the expiration is adjusted for any offset between the two clocks.
                transfer.ExpirationDate = TimeHelper.CalculateTimeDifferenceOfServerAndClient(this._transSettingsObj.DateRetentionPeriod, ControllerServerIOStatic.GetServerTime(ControllerServerIOStatic.GenerateClient(AccSettingsObj)), DateTime.Now);
                this.log.Trace("Expiration date after server client time zone validation: {0}", transfer.ExpirationDate);
                // With encryption, the body becomes the confidential message and a translated
                // placeholder text is sent as the visible message. With subject encryption too,
                // the visible subject is looked up by recipient language, falling back to
                // "Confidential Message" when that lookup throws. Without subject encryption, the
                // real subject is used both openly and confidentially.
                if (this._transSettingsObj.EncryptMessage)
                {
                    transfer.ConfidentialMessage = item.Body;
                    transfer.Message = LanguageDictionary.Current.Translate<string>("BodyServerLogText", "Text");
                    if (this._transSettingsObj.EncryptSubject)
                    {
                        transfer.ConfidentialSubject = item.Subject;
                        try
                        {
                            transfer.Subject = ConstantsModel.TRANSLATION_ENCRYPTED_SUBJECT[this._transSettingsObj.RecipientLang];
                        }
                        catch (Exception)
                        {
                            transfer.Subject = "Confidential Message";
                        }
                    }
                    else
                    {
                        transfer.Subject = item.Subject;
                        transfer.ConfidentialSubject = item.Subject;
                    }
                }
                else
                {
                    transfer.Subject = item.Subject;
                    transfer.Message = item.Body;
                }
                this.log.Trace("Finished start upload background-worker.");
                this.TransUplInfObj.ShowNoPasswordHint = false;
                // && binds tighter than ||. Generated mode applies when the option is Generated,
                // or when the quick states are non-null, all Established, and every recipient is
                // quick-enabled. With classification active, the view may hold no generated
                // password, because each send resets the settings, so one is requested from the
                // server. An option matching no branch leaves PasswordMode unset.
                if (this._transSettingsObj.PasswordOption == PasswordOptions.Generated || this.DynamicDataModelTransferDialog.QuickConnectionUserStates != null && this.DynamicDataModelTransferDialog.QuickConnectionUserStates.All(x => x.Value == QuickConnectionState.Established) && this.TransUplInfObj.QuickEnabledRecipients.All(x => x.Value))
                {
                    transfer.PasswordMode = PasswordMode.Generated;
                    transfer.Password = viewTransSettings.DynamicDataModelPasswordInput.ServerGeneratedPassword;

                    // If classification is active for this run, a password has to be generated. This is because everytime a email gets send the transfer-settings will get reset,
                    // including the downloadpassword.... .
                    if (ControllerEmailClassificationStatic.IsClassificationActiveForThisRun() && viewTransSettings.DynamicDataModelPasswordInput.ServerGeneratedPassword == null)
                    {
                        transfer.Password = this.GetServerGeneratedPassword();
                    }

                    this.TransUplInfObj.PasswordBased = true;
                }
                else if (this._transSettingsObj.PasswordOption == PasswordOptions.SendWithoutPassword)
                {
                    transfer.PasswordMode = PasswordMode.None;
                    if (DynamicDataModelSettings.Instance.GetDictValue<bool>(this._senderEmail, "storePasswords"))
                    {
                        this.TransUplInfObj.TransferPasswordIsNotLogged = true;
                        this.TransUplInfObj.ShowNoPasswordHint = true;
                    }
                    this.TransUplInfObj.PasswordBased = false;
                }
                else if (this._transSettingsObj.PasswordOption == PasswordOptions.Own)
                {
                    transfer.Password = this._viewTransSettings.viewPasswordInput.pbFirstPassword.Password;
                    transfer.PasswordMode = PasswordMode.Manual;
                }
                // A non-empty password is stored only in encrypted form. The key is derived by
                // GenerateHashWithSalt from the transfer manager's AlphaNumericSequence. When
                // there is no password, TransferPassword is left unchanged.
                if (!string.IsNullOrEmpty(transfer.Password))
                    this.TransUplInfObj.TransferPassword = EncryptionHelper.EncryptMessage(transfer.Password, EncryptionHelper.GenerateHashWithSalt(DynamicDataModelTransferManagerList.Instance.AlphaNumericSequence, "SALT_PLACEHOLDER"));

                if (ControllerEmailClassificationStatic.IsClassificationActiveForThisRun())
                {
                    this.TransUplInfObj.ClassificationLabel = PersistentDataModelEmailClassification.Instance.SelectedClassification.Label;
                    this.TransUplInfObj.ClassificationColorID = PersistentDataModelEmailClassification.Instance.SelectedClassification.ColorId;
                }

                // History is saved before the transfer starts, so the upload record is persisted
                // even if the callbacks never arrive.
                ControllerSystemIOStatic.SaveTransferHistory();

                // ListOfUploadClients is keyed by the draft EntryID. An older entry for the same
                // draft is replaced, not duplicated, because Add would fail on an existing key.
                if (DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.ContainsKey(TransUplInfObj.DraftMessageEntryID))
                {
                    DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.Remove(TransUplInfObj.DraftMessageEntryID);
                }

                DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.Add(this.TransUplInfObj.DraftMessageEntryID, new Tuple<TransferUploadInfoObj, Cryptshare.API.Client>(this.TransUplInfObj, this._client));
                // The ';'-delimited attachment list is stored on the draft. UploadCompleteCallback
                // removes it after a successful upload.
                AddAttachmentListToDraft(attachmentList, this.TransUplInfObj.DraftMessageEntryID);

                // Starts the upload without waiting, and StartUpload returns while it runs. The
                // callbacks run later and send UI work through the subpane's dispatcher.
                _client.BeginTransfer(transfer, new Cryptshare.API.UploadProgressChangedHandler(UploadProgressChangedCallback), new Cryptshare.API.UploadCompleteHandler(UploadCompleteCallback), new Cryptshare.API.UploadInterruptedHandler(UploadInterruptedCallback), null,
                    3000, new Cryptshare.API.UploadFilesFinishedHandler(UploadFilesFinishedCallback));
            }
            catch (IOException ex)
            {
                ControllerExceptionsStatic.ProcessException(ex, null);
            }
            catch (Exception ex)
            {
                this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() => ControllerExceptionsStatic.ProcessException(ex, LanguageDictionary.Current.Translate<string>("ExceptionDescriptionStartUpload", "Text"))));
            }
            finally
            {
                // The dialog close, the item close with save and the item's COM release are queued
                // on the UI thread. The inspector is released at once, on the current thread.
                this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this._winTransDia.Close();
                    item.Close(OlInspectorClose.olSave);
                    if (item != null)
                        Marshal.ReleaseComObject(item);
                }));
                if (this._inspector != null)
                    Marshal.ReleaseComObject(this._inspector);
            }
        }

        /// <summary>
        /// Does nothing unless classification is enabled for these settings. The classification ID
        /// is the label followed directly by the hex color, so label "Internal" and color "00FF00"
        /// give "Internal00FF00". The X-header is added only when the feature is active, an active
        /// classification list exists, and the selected classification has both a header name and a
        /// value. Header failures are logged as warnings and do not stop the upload.
        /// </summary>
        private void ApplyClassificationLogDetailsAndHeader(Cryptshare.API.Transfer transfer, MailItem olMailItem)
        {
            if (!this._transSettingsObj.IsClassificationEnabled())
            {
                return;
            }

            transfer.ClassificationId = this._transSettingsObj.TransferClassification.Label + this._transSettingsObj.TransferClassification.ClassificationHexColor;

            if (PersistentDataModelEmailClassification.Instance.IsClassificationFeatureActive
                && PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList is not null)
            {
                this.log.Debug("Adding classification to email header...");
                try
                {
                    if (!string.IsNullOrEmpty(PersistentDataModelEmailClassification.Instance.SelectedClassification.HeaderName)
                        && !string.IsNullOrEmpty(PersistentDataModelEmailClassification.Instance.SelectedClassification.HeaderValue))
                    {
                        RedemptionHelper.AddXHeaderToOlMailItem(olMailItem, PersistentDataModelEmailClassification.Instance.SelectedClassification.HeaderName,
                            PersistentDataModelEmailClassification.Instance.SelectedClassification.HeaderValue);
                    }
                }
                catch (Exception ex)
                {
                    this.log.Warn(ex, "Failed to set classification header!");
                }
            }
        }

        /// <summary>
        /// Looks up the draft by EntryID and stores the attachment list, joined with ';', in the
        /// "CS4OPROPS" property. If the draft cannot be found, this is only logged and the upload
        /// continues.
        /// </summary>
        private void AddAttachmentListToDraft(ObservableCollection<AttachmentObj> attachmentList, string draftEntryId)
        {
            this.log.Info("Start to add attachment list to draft...");

            MailItem mailItem = EmailDataHelper.GetMailItemById(draftEntryId);
            if (mailItem is not null)
            {
                EmailDataHelper.AddCS4OPROPS(mailItem, "CS4OPROPS", attachmentList.GetDelimitedList(';'));
            }
            else
            {
                this.log.Info("Found no draft mail item. Delimited attachment list will not be added.");
            }
        }

        /// <summary>
        /// The file's percentage is 100 / bytesTotal * bytesUploaded, using the callback's per-file
        /// totals. Overall progress uses the summed uploads over _bytesTotal. Example: files of 4
        /// MB and 6 MB with 2 MB of the first sent give 50% for that file and 20% overall. An
        /// unknown file name throws in the dictionary lookup; the error is only logged.
        /// </summary>
        private void UploadProgressChangedCallback(string currentFileNo, string currentFileName, double bytesUploaded, double bytesTotal, long bytesPerSecond)
        {
            try
            {
                this.TransUplInfObj.FileListUpdate[currentFileName].CurrentProgress = (100.0 / bytesTotal * bytesUploaded);
                this.TransUplInfObj.FileListUpdate[currentFileName].BytesUploaded = bytesUploaded;
                this.TransUplInfObj.FileListUpdate[currentFileName].KbPerSecond = bytesPerSecond;
                this._bytesUploaded = 0;
                foreach (TransferUploadFileInfoObj file in this.TransUplInfObj.FileList)
                    this._bytesUploaded += file.BytesUploaded;
                this.TransUplInfObj.CurrentProgress = 100.0 / this._bytesTotal * this._bytesUploaded;

                this.log.Trace(string.Format("Upload progress changed callback (fileNo: {0}| fileName: {1}| progress: {2}| KBps: {3})", currentFileNo, currentFileName, this.TransUplInfObj.FileListUpdate[currentFileName].CurrentProgress, bytesPerSecond));
            }
            catch (Exception e)
            {
                this.log.Error(e, "Failed to upload progress changed callback!");
            }
        }

        /// <summary>
        /// All file bytes have been sent. The record switches from uploading to processing on the
        /// server, and UploadCompleteCallback clears that flag.
        /// </summary>
        private void UploadFilesFinishedCallback()
        {
            this.log.Trace("Upload files finished callback.");
            this.TransUplInfObj.InProgress = false;
            this.TransUplInfObj.ProcessingOnServer = true;
        }

        /// <summary>
        /// Finishes the transfer on the client side. It first handles files the server removed,
        /// stopping the transfer when none are left. Otherwise it marks the record complete, saves
        /// history and starts the notification emails on the UI thread. If the SMS option applies,
        /// it then sends the password by SMS. The Redemption mail is released on every path,
        /// including the early cancel.
        /// </summary>
        private void UploadCompleteCallback(IDictionary<string, string> urlMappings, IDictionary<string, string> smtpMappings, string serverGenPassword, TransferError transferError, string trackingID)
        {
            try
            {
                this.log.Trace("Started to upload complete callback.");

                TransUplInfObj.ProcessingOnServer = false;
                this.log.Trace("Started to check transfer error object ...");

                if (transferError != null)
                {
                    if (transferError.PreProcessingRemovedFiles != null && transferError.PreProcessingRemovedFiles.Count > 0
                        || transferError.FailedArchivingRemoved != null && transferError.FailedArchivingRemoved.Count > 0
                        || transferError.AllFilesRemoved)
                    {
                        var cancelTransfer = false;
                        // Each file removed by pre-processing is recorded with the pre-processor's
                        // output. When that output is missing, a substitute entry with an
                        // explanatory message is created, so every removed file gets a reason.
                        if (transferError.PreProcessingRemovedFiles?.Count > 0)
                        {
                            // Some files have been removed by preprocessing (incl. pre-processing outputs)
                            foreach (var removedFile in transferError.PreProcessingRemovedFiles)
                            {
                                var fileOutput = transferError.PreProcessingOutputs.Where(fileOutput => fileOutput.TransferFileName == removedFile).FirstOrDefault();
                                if (fileOutput?.PreProcessingOutput == null)
                                {
                                    // A pre-processing command apparently failed without generating output JSON.
                                    fileOutput = new PreProcessingOutputInfo(removedFile,
                                        message: "Pre-Processor has exited without producing an output.");
                                }

                                this.TransUplInfObj.ErrorStatus.AddRemovedFile(fileOutput.TransferFileName,
                                       Models.TrasnferManager.dataobjects.RemovalReason.Preprocessing, fileOutput.PreProcessingOutput);
                                this.log.Info($"File {fileOutput.TransferFileName} was removed by the pre-processor. Additional information: {fileOutput.PreProcessingOutput}");
                            }
                        }

                        if (transferError.FailedArchivingRemoved?.Count > 0)
                        {
                            foreach (var failedArchiving in transferError.FailedArchivingRemoved)
                            {
                                this.TransUplInfObj.ErrorStatus.AddRemovedFile(failedArchiving,
                                       Models.TrasnferManager.dataobjects.RemovalReason.Archival, null);
                                this.log.Warn($"File {failedArchiving} was removed from the transfer by the server because of an archiving problem.");
                            }
                        }

                        // With every file removed nothing can be uploaded, so the transfer is
                        // canceled. With files remaining, the record waits for the user to decide
                        // between sending the rest and canceling.
                        if (transferError.AllFilesRemoved)
                        {
                            // All files were removed -> File upload cannot continue.
                            this.TransUplInfObj.ErrorState = Models.TrasnferManager.dataobjects.UploadErrorState.AllFilesRemoved;
                            this.log.Warn("All files were removed; cancelling transfer...");
                            cancelTransfer = true;
                        }
                        else
                        {
                            // At least one file remains in the transfer -> User can decide whether to cancel the upload or send the transfer with the remaining files.
                            this.TransUplInfObj.ErrorState = Models.TrasnferManager.dataobjects.UploadErrorState.PendingUserInput;
                            this.log.Warn("Some files were removed; user decision is pending.");
                        }

                        // The removed-files dialog and the upload item in the explorer's transfer
                        // pane are opened on the UI thread in both cases, so the user always sees
                        // which files were dropped.
                        this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Custom.Helpers.PreprocessingFileDialogHelper.ShowPreprocessingRemovedFilesDialog(TransUplInfObj, _client);
                            Microsoft.Office.Interop.Outlook.Explorer objExplorer = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer();
                            Brirotro.TelneVia.Views.TransferManager.ExplorerSubpaneHost explorerSubpaneHost = AddinModule.CurrentInstance.adxOlFormsCollection_mailExplorer.GetForm(objExplorer) as Brirotro.TelneVia.Views.TransferManager.ExplorerSubpaneHost;
                            Controllers.TransferManager.ControllerTransferManagerStatic.OpenUploadProgressItemByTransferId(TransUplInfObj.TrackingId, explorerSubpaneHost.WPFSubpaneHostExplorer);
                        }));

                        // A canceled transfer is taken out of ListOfUploadClients and the method
                        // returns before any notification or SMS step runs.
                        if (cancelTransfer)
                        {
                            this.log.Warn("Canceled the transfer!");
                            this.TransUplInfObj.Canceled = true;
                            this.TransUplInfObj.InProgress = false;
                            DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.Remove(TransUplInfObj.DraftMessageEntryID);
                            return;
                        }
                    }
                }
                this.log.Trace("No critical/transfer-cancelling errors on server side detected.");

                this.log.Trace("Finished to check transfer error object.");
                this.log.Trace("Started to rearange mappings ...");
                // Reorganizes the server's mappings by recipient SMTP address for the notification
                // email step. Failures there are reported, and whatever mappings were built are
                // still used.
                IDictionary<string, IDictionary<string, string>> mergedMappings = PrepareUrlMappings(urlMappings, smtpMappings);
                this.log.Trace("Finished to rearange mappings.");
                foreach (TransferUploadFileInfoObj file in this.TransUplInfObj.FileList)
                    file.CurrentProgress = 100.0;
                this.TransUplInfObj.CurrentProgress = 100.0;
                // The duration is in seconds, formatted with "00.00": 12.3456 becomes "12.35" and
                // 5.2 becomes "05.20".
                this.TransUplInfObj.TrackingId = trackingID;
                this.TransUplInfObj.UploadAvailable = true;
                this.TransUplInfObj.SuccessSent = true;
                this.TransUplInfObj.SentDateStop = DateTime.Now;
                this.TransUplInfObj.SentDateDuration = (this.TransUplInfObj.SentDateStop - this.TransUplInfObj.SentDateStart).TotalSeconds.ToString("00.00");
                this.log.Trace("Upload finished date: {0}", this.TransUplInfObj.SentDateStop);
                this.log.Trace("Upload duration: {0}", this.TransUplInfObj.SentDateDuration);
                // History is saved with the final state, and the draft's attachment list property
                // is removed because the upload no longer needs it.
                ControllerSystemIOStatic.SaveTransferHistory();
                EmailDataHelper.RemoveCS4OPROPS(this.TransUplInfObj.DraftMessageEntryID);
                this.log.Trace("Finished to upload complete callback.");

                // If sending the notification emails fails, the server is told that sender
                // notification failed for this tracking ID. A new TransferError carrying only that
                // flag is created when the server reported no error object.
                WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (!EmailFactory.StartEmailNotificationSending(this._recipientsTypeObj, mergedMappings, this.DynamicDataModelTransferDialog, this.TransUplInfObj, this._transSettingsObj, this.AccSettingsObj, this._originalMailItemId, this.DynamicDataModelTransferDialog.Attachments))
                    {
                        if (transferError == null)
                        {
                            transferError = new TransferError()
                            {
                                SenderNotificationFailed = true
                            };
                        }
                        else
                        {
                            transferError.SenderNotificationFailed = true;
                        }
                        ControllerServerIOStatic.UpdateTransferErrorObject(ControllerServerIOStatic.GenerateClient(this.AccSettingsObj), transferError, trackingID);
                    }
                }));

                // Send password via SMS.
                if (PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ActivateSmsGatewayFeature
                    && this._transSettingsObj.PasswordOption != PasswordOptions.SendWithoutPassword
                    && this._transSettingsObj.SendPasswordViaSmsGateway
                    && TransUplInfObj.RecipientListAddressBookEntries.Count > 0)
                {
                    foreach (var mapping in smtpMappings)
                    {
                        var addressBookEntry = TransUplInfObj.RecipientListAddressBookEntries.FirstOrDefault(x => x.SmtpAddress.Equals(mapping.Value, StringComparison.CurrentCultureIgnoreCase));
                        if (addressBookEntry != null)
                        {
                            addressBookEntry.TransferID = mapping.Key;
                        }
                    }
                    var errorResultList = ControllerSmsGatewayStatic.InitiateSmsSending(this.TransUplInfObj, this.AccSettingsObj, this.WpfSubpaneHost, this._transSettingsObj);
                    // Failures from SMS sending are collected and shown together in one modal
                    // window on the UI thread.
                    if (errorResultList.Count > 0)
                    {
                        WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            var windSmsErrorResult = new Windows.WindowSmsErrorResult(errorResultList);
                            windSmsErrorResult.ShowDialog();
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "Failed to upload completed callback!");
                this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() => ControllerExceptionsStatic.ProcessException(ex, null)));
            }
            finally
            {
                if (this._rdoMail != null)
                    Marshal.ReleaseComObject(this._rdoMail);
            }
        }

        /// <summary>
        /// Called when the upload stops early. An error message is shown only when the user did not
        /// cancel; a user's cancel sets Canceled beforehand. In both cases the record is marked
        /// canceled and not in progress, the client entry is removed and the Redemption mail is
        /// released.
        /// </summary>
        private void UploadInterruptedCallback(Exception exception)
        {
            this.TransUplInfObj.ProcessingOnServer = false;
            this.log.Error(exception, "Failed to upload interrupted callback!");
            this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() => this.log.Warn(exception, "Failed to upload. Was cancelled or interrupted!")));
            if (!this.TransUplInfObj.Canceled) // not the user's cancel (ControllerUploadManagerStatic.StopUpload)
                this.WpfSubpaneHost.Dispatcher.BeginInvoke((Action)(() => ControllerExceptionsStatic.ProcessException(exception, null)));
            this.TransUplInfObj.InProgress = false;
            this.TransUplInfObj.Canceled = true;
            DynamicDataModelTransferManagerList.Instance.ListOfUploadClients.Remove(TransUplInfObj.DraftMessageEntryID);
            if (this._rdoMail != null)
                Marshal.ReleaseComObject(this._rdoMail);
        }

        internal IDictionary<string, IDictionary<string, string>> PrepareUrlMappings(
          IDictionary<string, string> urlMappings,
          IDictionary<string, string> smtpMappings)
        {
            Dictionary<string, IDictionary<string, string>> dictionary = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            try
            {
                foreach (KeyValuePair<string, string> urlMapping in urlMappings)
                    dictionary.Add(smtpMappings[urlMapping.Key], new Dictionary<string, string>()
          {
            {
              "metaid",
              urlMapping.Key
            },
            {
              "url",
              urlMappings[urlMapping.Key]
            }
          });
            }
            catch (Exception ex)
            {
                ControllerExceptionsStatic.ProcessException(ex, null);
            }
            return dictionary;
        }
    }
}
