/*
 * Runs the Cryptshare send flow for one Outlook mail inspector. The send button handler checks the
 * body format, the account, the credentials, the server state and the terms of use, and registers
 * an attachment-size close condition. It then either shows the side pane (unless told not to) and
 * starts a worker that builds the inspector sequence object, or, when the pane is already visible,
 * opens the transfer dialog. Dropped files and folders are checked, then either added to the
 * attachment manager one by one or packed into a zip in a per-mail temp folder by a second worker
 * that reports progress to the pane. The account, sequence object, zip, worker and file counters
 * are fields shared by these entry points and their worker callbacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Cryptshare.API.Communication;
using Ionic.Zip;
using NLog;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.SettingsWizard;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Custom;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Models;
using Brirotro.TelneVia.Models.EmailClassification;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Utils;
using Brirotro.TelneVia.Views.AttachmentManager;
using Brirotro.TelneVia.Windows;
using Outlook = Microsoft.Office.Interop.Outlook;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Controllers.AttachmentManager
{
    /// <summary>
    /// Per-inspector controller that the sub-pane host reaches through its ControllerMailInspector
    /// property. It owns the state of one send attempt and one zip job at a time.
    /// </summary>
    public class ControllerMailInspector
    {

        #region Fields

        #region private



        /// <summary>
        /// Class-scoped NLog logger; every step below logs through it at a level that matches its
        /// weight.
        /// </summary>
        readonly Logger log = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Server settings supply per-account values such as the terms-of-use flag and the
        /// attachment size that forces Cryptshare.
        /// </summary>
        private readonly IServerSettingsService _serverSettingsService;
        /// <summary>
        /// Holds the list of configured accounts and the active account that the button handler
        /// sets before any check runs.
        /// </summary>
        private readonly IUserSettingsService _userSettingsService;
        /// <summary>
        /// Used only to get a client for requesting the terms of use from the server.
        /// </summary>
        private readonly ICryptshareService _cryptshareService;
        /// <summary>
        /// Host of the attachment manager model and its dispatcher; worker callbacks marshal UI
        /// changes through it.
        /// </summary>
        private readonly WPFSubpaneHost _wpfSubPaneHost;

        /// <summary>
        /// Created on the worker thread in StartBackgroundWorker and disposed when that worker
        /// completes; StoreVerification forwards to it.
        /// </summary>
        private CryptshareInspectorSequenceObj _cryInsSeqObj;
        /// <summary>
        /// Account for the current button press. It is looked up again on every press and set to
        /// null when the sequence worker completes.
        /// </summary>
        private AccountSettingsObj _accSetObj;

        /// <summary>
        /// Archive being built for the latest zipped drop. SaveProgress disposes it and sets it to
        /// null when cancellation is pending.
        /// </summary>
        private ZipFile zip;
        /// <summary>
        /// Count of non-directory entries written so far; shown as the first number in the progress
        /// text.
        /// </summary>
        private int filesSaved;
        /// <summary>
        /// Count of files expected in the archive, counted from the dropped paths before saving;
        /// SaveProgress falls back to the library's entry count if it is still zero.
        /// </summary>
        private int filesTotal;
        #endregion

        #region public

        //List holds coditions to prevent closing of telnevia
        public List<ICondition> CloseConditionList { get; set; }
        //List holds conditions to prevent opening
        public List<ICondition> StartConditionList { get; set; }
        /// <summary>
        /// Replaced by a new worker for every zipped drop, so CancelZipProcess always targets the
        /// most recent zip job.
        /// </summary>
        public System.ComponentModel.BackgroundWorker ZipWorker { get; set; }

        #endregion

        #endregion

        /// <summary>
        /// Byte limit that each dropped file's length is compared against, on 32-bit operating
        /// systems only; a hit is passed to the zip dialog as a flag.
        /// </summary>
        private const Int64 FILE_SIZE_THRESHOLD = 4509715660;
        



        #region ctors

        /// <summary>
        /// Leaves all injected services and the host null, so only members that do not touch them
        /// can be used on such an instance.
        /// </summary>
        public ControllerMailInspector() { }

        /// <summary>
        /// Stores the host and the three services; nothing is validated, and the condition lists
        /// stay null until the first Add call.
        /// </summary>
        public ControllerMailInspector(WPFSubpaneHost wpfSubPaneHost, IServerSettingsService serverSettingsService, IUserSettingsService userSettingsService, ICryptshareService cryptshareService)
        {
            _wpfSubPaneHost = wpfSubPaneHost;
            _serverSettingsService = serverSettingsService;
            _userSettingsService = userSettingsService;
            _cryptshareService = cryptshareService;
        }

        #endregion

        #region methods

        /// <summary>
        /// 'SendWithCryptshare' button, used in ribbon and task pane, event handler. Toggles the visibility of the Cryptshare task pane, within the email view. 
        /// </summary>
        /// <param name="formsCollection">Forms collection item of the add-in</param>
        /// <param name="form">Task pane form of the mail inspector</param>
        /// <param name="changeVisibility">Default value is 'true', when set to 'false' it won't change the visibility of the Cryptshare task pane.</param>
        public void SendWithCryptshareButtonPressed(AddinExpress.OL.ADXOlFormsCollectionItem formsCollection, InspectorSubpaneHost form, bool changeVisibility = true)
        {
            // Declared outside the try block so the finally block can release the COM object
            // whichever path the method leaves by.
            Outlook.Inspector inspector = null;
            try
            {
                log.Info("Pressed 'SendWithCryptshare' Button.");

                inspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                var mail = (inspector.CurrentItem as Outlook.MailItem);
                // Rich text mails stop the flow before any account or server work is done.
                if (mail.BodyFormat == Outlook.OlBodyFormat.olFormatRichText)
                {
                    log.Warn("Selected body format (olFormatRichText) is not supported! Operation will be aborted.");
                    MessageBox.Show(LanguageDictionary.Current.Translate<string>("RtfWarningMsgBox", "Text"),
                                     LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"),
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Warning);
                    return;
                }

                string email = EmailDataHelper.GetCurrentUserSmtpAddress(false);
                log.Debug("Currently used SMTP address: " + email);
                // Matches the inspector's sender address against the stored accounts without
                // regard to case. An account created below is not added to UserAccounts; it only
                // becomes the active account.
                _accSetObj = _userSettingsService.UserAccounts.FirstOrDefault(x => x.EMailAddress.Equals(email, StringComparison.OrdinalIgnoreCase));
                if (_accSetObj == null)
                {
                    log.Debug("Corresponding AccountSettingsObj could not be found and will be created...");
                    _accSetObj = new AccountSettingsObj();
                    _accSetObj.EMailAddress = email;
                }
                log.Debug("The AccountSettingsObj could be found by using the given email address (" + email + ").");
                _userSettingsService.ActiveUserAccount = _accSetObj; //neede for next operation


                // Runs after ActiveUserAccount is set, so the account is already active even when
                // the flow stops here.
                if (PreventUsingCryptshareBecauseOfDefaultMailAccountOnly(email))
                {
                    log.Warn("Because the add-in is forced to use the default mailbox account only, the procedure will be aborted.");
                    return;
                }


                //### Validate setting data ###

                if (CheckCredentialsComplete(_accSetObj))
                {
                    log.Debug("Persisting user settings...");
                    // A complete account is written back to the persistent model on every press,
                    // before the server is contacted.
                    ControllerSettingsWizard.WriteSettingsToPersitentModel(_accSetObj.EMailAddress, _accSetObj.ServerUrl, _accSetObj.FirstName, _accSetObj.LastName, _accSetObj.SenderPhone, _accSetObj.ResponsibleOutlookAccountSMTP, _accSetObj);
                }
                else
                {
                    log.Info("Some credentials for the given account (" + email + ") are missing. Starting configuration wizard...");
                    // The wizard runs modally and the handler then returns, so the user must press
                    // the button again once the configuration is done.
                    var w = new WindowConfigurationWizard(email, _accSetObj, formsCollection, form);
                    w.ShowDialog();
                    return;
                }

                //### Validate server state ###

                if (!ValidateServerStatus(_accSetObj) && !form.Visible)
                {
                    log.Trace("Because the add-in is deactivated or the server state is invalid, the procedure will be aborted.");
                    // Marks Cryptshare as inactive in the attachment manager model so the pane
                    // state matches the aborted flow.
                    _wpfSubPaneHost.DynamicModelAttachmentManager.IsCryptshareActive = false;
                    return;
                }

                //### Validate terms of use ###
                var termsOfUse = TermsOfUseMustBeAccepted(_accSetObj);
                // A non-null value is the server's last-changed time of the terms, which the
                // overlay receives.
                if (termsOfUse!=null)
                {
                    log.Debug("Show terms of use overlay, because they must be accepted...");
                    WindowTermsOfUseOverlay win = new WindowTermsOfUseOverlay(inspector, _userSettingsService, termsOfUse??DateTime.MinValue);

                    // The overlay is registered in the shared list before the modal call blocks,
                    // so other code can reach it while it is open.
                    DynamicModelInspectorAssignement.Instance.TermsOfUseWindowList.Add(win);
                    bool? dlgRes = win.ShowDialog();
                    // Both false and a null dialog result count as declining the terms.
                    if (dlgRes != true)
                    {
                        log.Info("Terms of user has been declined. Operation will be aborted.");
                        return;
                    }
                }

                //### Validate attachment count and size ###

                if (this.CloseConditionList != null)
                {
                   
                    log.Info("Validate close conditions, to may prevent closing TelneVia...");
                    // Removes an earlier size-threshold condition so that repeated presses do not
                    // stack duplicates before a new one is added.
                    var attachmentTreshold = form.WPFSubPaneHost.ControllerMailInspector.CloseConditionList.Find(x => x is CloseConditionAttachmentSizeAboveThreshold);
                    if (attachmentTreshold != null)
                    {
                        log.Debug("Close conditions were already part of the list and will now be removed...");
                        form.WPFSubPaneHost.ControllerMailInspector.CloseConditionList.Remove(attachmentTreshold);
                    }
                }

                log.Debug("Adding close condition ...");
                // The condition gets a delegate rather than a number, so the attachment size is
                // read again each time the condition is evaluated. It is compared with the
                // per-account server value "forceCryptshareAttachmentSizeMin".
                AddCloseCondition(new CloseConditionAttachmentSizeAboveThreshold(
                        form.WPFSubPaneHost.ControllerMailInspector.GetCurrentAttachmentSizeInMB,
                        _serverSettingsService.GetDictValue<double>(_accSetObj.EMailAddress, "forceCryptshareAttachmentSizeMin"),
                        LanguageDictionary.Current.Translate<string>("CloseConditionAttachmentSizeAboveThreasholdMsg", "Text")));

                // A true result means the pane was already visible and the transfer dialog or a
                // blocking message took over, so no sequence worker is started.
                if (SetSidePaneVisibility(changeVisibility, form, inspector))
                {
                    log.Debug("Because the Attachment-Manager was not visible, the procedure will be aborted and the side pane will be shown...");
                    return;
                }

                // Reached only when the pane has just been shown or its visibility was left
                // unchanged.
                StartBackgroundWorker();

            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to Press 'SendWithCryptshare' Button!");
                // The error dialog is queued on the host's dispatcher with BeginInvoke, so it runs
                // asynchronously on the UI thread.
                this._wpfSubPaneHost.Dispatcher.BeginInvoke(new Action(() => ControllerExceptionsStatic.ProcessException(ex, LanguageDictionary.Current.Translate<string>("ExceptionDescriptionSendWithCryptshareButtonPressed", "Text"))));
            }
            finally
            {
                // Releases the inspector's runtime callable wrapper on every exit path, including
                // the early returns.
                if (inspector != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(inspector);
            }

             log.Trace("Successfully Pressed 'SendWithCryptshare' Button!");
        }

        /// <summary>
        /// Returns true only when the "use default account only" setting is on and the sender
        /// differs from the primary account. In that case a warning naming the primary address is
        /// shown.
        /// </summary>
        private bool PreventUsingCryptshareBecauseOfDefaultMailAccountOnly(string email) {
            try
            {
                log.Info("Checking if " + email + " is primary mail account...");
                // Takes the first entry of the returned list; an empty list throws here and ends
                // in the catch below.
                var primaryAccountEmail = RedemptionHelper.GetPrimaryUserAccount()[0].AccountEmail;
                log.Debug("Determined primary mail account is: " + primaryAccountEmail);

                // These argument checks sit inside the try block, so whatever they raise is logged
                // and the method returns false.
                Args.AsRequiredAndNotEmpty(primaryAccountEmail, nameof(primaryAccountEmail));
                Args.AsRequired(email, nameof(email));
                if (PersistentDataModelUserSettings.Instance.UseDefaultEmailAccountOnly && !(primaryAccountEmail.Equals(email, StringComparison.OrdinalIgnoreCase)))
                {
                    log.Info("Preventing using Cryptshare because the user tries to use a non primary account...");
                    MessageBox.Show(string.Format(LanguageDictionary.Current.Translate<string>("PrimaryAccountWarningMsgBox", "Text"), primaryAccountEmail),
                        LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return true;
                }
            }
            catch (Exception ex)
            {

                // On any failure the check lets sending continue rather than blocking it.
                log.Error(ex, "Failed to to check for 'UseDefaultEmailAccountOnly'. The Cryptshare sending process could may not be aborted.");
            }
            log.Debug("The given email account was qualified to use Cryptshare.");
            return false;
        }

        /// <summary>
        /// The sequence object is built on a worker thread so the inspector UI stays responsive
        /// while it starts up.
        /// </summary>
        private void StartBackgroundWorker()
        {
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();

            bw.DoWork += (sender, e) =>
            {
                log.Info("Starting CryptshareInspectorSequenceObj in separate thread...");
                // The two numeric arguments are passed straight to the sequence object's
                // constructor.
                _cryInsSeqObj = new CryptshareInspectorSequenceObj(_accSetObj, _wpfSubPaneHost, 80, 15000);
                e.Result = _cryInsSeqObj;
            };

            // Runs for both success and failure; an error is only logged, and cleanup happens in
            // both cases.
            bw.RunWorkerCompleted += (sender, e) =>
            {
                log.Debug("Separate thread for CryptshareInspectorSequenceObj is complete.");
                if (e.Error != null)
                {
                    log.Error(e.Error, "An error occurred in the separate thread of the CryptshareInspectorSequenceObj.");
                }
                // Disposes the sequence object but keeps the reference, so a later
                // StoreVerification still reaches the disposed instance.
                _cryInsSeqObj?.Dispose();
                // Clears the account, so a SetSidePaneVisibility call that arrives afterwards
                // without a new button press passes null to the transfer dialog.
                if (_accSetObj != null) _accSetObj = null;
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Returns false when the caller should go on starting the worker: either changeVisibility
        /// is false or the pane was hidden and is now shown. Returns true when the pane was
        /// visible, after a blocking message or after the transfer dialog.
        /// </summary>
        private bool SetSidePaneVisibility(bool changeVisibility, InspectorSubpaneHost form, Outlook.Inspector olInspector) {

            log.Info("Setting Attachment-Manager visibility...");
            if (!changeVisibility)
            {
                log.Debug("The visibility will not be changed because it is aborted by external parameter.");
                return false;
            }

            if (!form.Visible)
            { //Show pane
                log.Debug("Switch Attachment-Manager to visible.");
                // Sets the flag and calls Show, so the model and the form agree on visibility.
                form.IsVisible = true;
                form.Show();
                return false;
            }
            else
            { //Hide pane & abort
                log.Debug("Switch Attachment-Manager to invisible.");
                //only if enabled
                if ((PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList?.ForceSelection ?? false))
                {
                    //Only if no classifaction is selected
                    if (PersistentDataModelEmailClassification.Instance.SelectedClassification.ColorId == 0)
                    {
                        log.Info("Because no classification was selected, the Attachment-Manager could not be shown.");
                        MessageBox.Show(LanguageDictionary.Current.Translate<string>("ClassificationSelectionForcedMsg", "Text"),
                        LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                        return true;
                    }
                }

                // is IsClientVerified enabled
                if (_wpfSubPaneHost != null && !_wpfSubPaneHost.IsClientVerified)
                {
                    log.Info("Because a classification must be selected first, the Attachment-Manager will not be shown.");
                    MessageBox.Show(LanguageDictionary.Current.Translate<string>("NotVerifiedMsgBox", "Text"),
                        LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return true;
                }

                // Starts the transfer with the current account once the pane is visible and both
                // checks have passed.
                ControllerTransferDialogStatic.ShowTransferDialog(olInspector, form, _accSetObj);

            }
            // Reached after the transfer dialog call, so the caller never starts the sequence
            // worker in this case.
            return true;
        }

        /// <summary>
        /// Check if credetials are complete. What is miss reconfigure ALL
        /// </summary>
        /// <param name="accountSettingsObj"></param>
        /// <returns></returns>
        internal bool CheckCredentialsComplete(AccountSettingsObj accountSettingsObj) {

            log.Info("Checking for missing credentials...");
            // Checked in order, and the first empty value stops the check. A value of "*" counts
            // as missing for the server URL, first name, last name and phone, but not for the
            // email address. For example, ServerUrl "*" returns false and the wizard opens.
            if (accountSettingsObj == null) return false;
            if (string.IsNullOrEmpty(accountSettingsObj.EMailAddress)) return false;
            if (string.IsNullOrEmpty(accountSettingsObj.ServerUrl) || accountSettingsObj.ServerUrl == "*") return false;
            if (string.IsNullOrEmpty(accountSettingsObj.FirstName) || accountSettingsObj.FirstName == "*") return false;
            if (string.IsNullOrEmpty(accountSettingsObj.LastName) || accountSettingsObj.LastName == "*") return false;
            if (string.IsNullOrEmpty(accountSettingsObj.SenderPhone) || accountSettingsObj.SenderPhone == "*") return false;
            return true;
        }

        /// <summary>
        /// Returns the server's last-changed time when the stored acceptance is older or missing,
        /// and null when the terms need not be shown.
        /// </summary>
        public DateTime? TermsOfUseMustBeAccepted(AccountSettingsObj accountSettings) {

            log.Info("Checking if terms of use have to be accepted...");
            // Throws before any server call, unlike the other checks in this class, which return
            // false.
            if (accountSettings == null) throw new ArgumentNullException(nameof(accountSettings));

            if (!_serverSettingsService.GetDictValue<bool>(accountSettings.EMailAddress, "showTermsOfUse"))
            {
                log.Debug("Terms of use don't must be shown because of server given settings.");
                return null;
            }

            log.Info("Requesting terms of use from server...");
            // The server is contacted only when the terms-of-use setting is enabled.
            var terms = _cryptshareService.GetClient(accountSettings).RequestTermsOfUse();

            DateTime? lastTime = accountSettings.LastAcceptedTermsOfUse;
            // Falls back to the latest acceptance among accounts that share the same server URL.
            // Max over nullable values returns null for an empty set, which the comparison below
            // treats as the smallest date.
            lastTime = lastTime ??_userSettingsService.UserAccounts.Where(userAccount => userAccount.ServerUrl == accountSettings.ServerUrl).Select(userAccount => userAccount.LastAcceptedTermsOfUse).Max();

            log.Debug("The last date the terms of use were accepted is " + lastTime.ToString() + ".");

            // If the last acceptance was at T1 and the terms changed at a later T2, T2 is
            // returned. If T1 is equal to or after T2, null is returned.
            if ((lastTime ?? DateTime.MinValue) < terms.LastChanged)
                return terms.LastChanged;
            return null;
        }
        /// <summary>
        /// Dropfunction will process the dropped files (files and/or directories). Files to constant size 
        /// limitation and prepare them for inserting them to the attachment list. 
        /// </summary>
        /// <param name="pathes">Directories and files to add via dropping it to the main plug-in region.</param>
        public void DropFilesToAttachmentManager(List<string> pathes)
        {
            log.Info("Processing to Attachment-Manager dropped files...");
            //########## Check if contains encrypted Email & Check filename limitation ##############
            Outlook.Inspector inspector = null;
            // Three states: false adds the files directly, true zips them, and null means the zip
            // dialog was cancelled. False is also kept when no folder was dropped, because the
            // dialog then never opens.
            bool? zipCancleResult = false;
            bool hitFileSizeThreashold = false;
            string zipRootName = "";

            try
            {
                log.Trace("Fetching active mail inspector...");
                inspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                // Every path is checked before any file is added, so one path that is too long or
                // one encrypted message aborts the whole drop.
                for (int i = 0; i < pathes.Count; i++)
                {
                    log.Debug("Checking file name and path length (" + pathes[i] + ")...");
                    //Check for filesize limitaion error (windows max. 260 chars)
                    if (ControllerMailInspectorStatic.IsFilePathTooLong(pathes[i]))
                    {
                        log.Warn("Filename including the path is too long! Operation will be aborted.");
                        ControllerMailInspectorStatic.ShowFilenameTooLongDialog(pathes[i]);
                        return;
                    }

                    FileInfo fileInfo = new FileInfo(pathes[i]);

                    log.Debug("Checking if the filename '" + fileInfo.Name + " is an encrypted message...");
                    //Check if this is the encrypted message -> nope
                    if (Custom.Helpers.ConfidentialMessageHelper.IsConfidentialMessage(fileInfo.Name))
                    {
                        log.Warn("File " + fileInfo.Name + " was identified as encrypted message! Operation will be aborted.");
                        WindowInfo w = new WindowInfo(string.Format(LanguageDictionary.Current.Translate<string>("InfoWindowEncryptedMessageFileForbiddenText", "Text"), fileInfo.Name));
                        w.ShowDialog();
                        return;
                    }
                }

                // The check loop above does nothing for an empty list, so the empty case is caught
                // only here.
                if (pathes.Count == 0)
                {
                    log.Warn("Operation will be aborted, because file path count is 0.");
                    return;
                }

                //########## Check filesize property of drag'n'drop objects if threshold better than 4.5 GB is hit and assign flag when so ##############
                if (!Environment.Is64BitOperatingSystem)
                {
                    log.Info("Checking if file size is above 4.2 Gigabyte, because operating system is 32Bit...");
                    log.Debug("Iterating trough all items in pathes...");
                    foreach (string content in pathes)
                    {
                        log.Trace("Item: " + content);
                        log.Trace("Requesting file attributes of " + content + "...");
                        // A path that does not exist throws here and ends in the catch block,
                        // which aborts the drop.
                        FileAttributes attributes = File.GetAttributes(content);

                        log.Debug("If " + content + " is folder, search recursively to accumulate size.");
                        if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            foreach (var file in Directory.GetFiles(content, "*.*", SearchOption.AllDirectories))
                            {
                                var fileLen = new FileInfo(file).Length;
                                log.Trace($"Size of {file} is {fileLen} bytes.");
                                if (fileLen > FILE_SIZE_THRESHOLD)
                                {
                                    log.Warn($"File ({file}) is above threshold ({FILE_SIZE_THRESHOLD} bytes)! File will be skipped.");
                                    hitFileSizeThreashold = true;
                                    // Stops at the first oversized file; the outer loop then stops
                                    // as well because the flag is set.
                                    break; //One file bigger than 4.5 GB
                                }
                            }
                        }
                        else
                        {
                            var fileLen = new FileInfo(content).Length;
                            log.Trace($"Size of {content} is {fileLen} bytes.");
                            if (fileLen > FILE_SIZE_THRESHOLD)
                            {
                                log.Warn($"File ({content}) is above threshold ({FILE_SIZE_THRESHOLD} bytes)! File will be skipped.");
                                hitFileSizeThreashold = true;
                                break; //One file bigger than 4.5 GB
                            }

                        }
                        if (hitFileSizeThreashold) break;
                    }
                }

                log.Info("Showing zip dialog if dropped content contains folder with subfolder...");
                // The dialog opens once, for the first folder found, and its choice applies to
                // every dropped path, files included.
                foreach (string content in pathes)
                {
                    if (Directory.Exists(content)) {
                        log.Debug("Creating new object of WindowZipDialog...");
                        var zipDialog = new WindowZipDialog(hitFileSizeThreashold);
                        log.Debug("Showing WindowZipDialog...");
                        zipCancleResult = zipDialog.ShowDialog();
                        // A cancelled dialog is mapped to null so that it is told apart from
                        // choosing not to zip.
                        zipCancleResult = zipDialog.WasCanceld ? null : zipCancleResult;
                        log.Trace($"Result of {nameof(WindowZipDialog)} to zip content is {zipCancleResult}.");
                        // The text box value becomes the base name of the archive file.
                        zipRootName = zipDialog.tbZipName.Text;
                        log.Trace("Name of the zip is " + zipRootName + ".");
                        break;
                    }
                }

                if (zipCancleResult == null)
                {
                    log.Warn("Zip content dialog result was null! Operation will be aborted.");
                    return;
                }

                else if (zipCancleResult == false)
                {
                    log.Info("Don't zip dropped content, instead adding content to Attachment-Manager...");
                    //content = selected file or folder
                    for (int i = 0; i < pathes.Count; i++)
                    {
                        log.Debug("Adding content recursively...");
                        if (Directory.Exists(pathes[i]))
                        {
                            foreach (var fileAddToMail in Directory.GetFiles(pathes[i], "*.*", SearchOption.AllDirectories))
                            {
                                log.Trace("Adding file " + fileAddToMail + "...");
                                this._wpfSubPaneHost.DynamicModelAttachmentManager.AttachmentAdd(new AttachmentObj(fileAddToMail));
                            }
                        }
                        else
                        {
                            log.Trace("Adding file " + pathes[i] + "...");
                            this._wpfSubPaneHost.DynamicModelAttachmentManager.AttachmentAdd(new AttachmentObj(pathes[i]));
                        }
                    }
                    return;
                }
                else
                {
                    log.Info("Creating zipped content...");
                    // Showing a background thread for starting zip and transfer, blocks progress bar update of transfer window.
                    log.Debug("Creating separate thread for zipping content...");
                    // A new worker per zipped drop that supports cancellation, because
                    // CancelZipProcess depends on it.
                    ZipWorker = new System.ComponentModel.BackgroundWorker();
                    ZipWorker.WorkerSupportsCancellation = true;

                    log.Debug("Creating object ZipFile...");
                    // Assigning the field lets SaveProgress, which is subscribed below, see the
                    // same archive.
                    this.zip = new ZipFile(); // disposed when the worker saving it has completed
                    {
                        zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                        log.Trace("Compression level: " + zip.CompressionLevel.ToString());
                        // DotNetZip writes Zip64 structures only when sizes or entry counts need
                        // them.
                        zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                        log.Trace("Use Zip64 when saving: " + zip.UseZip64WhenSaving.ToString());
                        // A value of -1 turns off DotNetZip's parallel deflate, so each entry is
                        // compressed on the saving thread.
                        zip.ParallelDeflateThreshold = -1;
                        log.Trace("Parallel deflate threshold: " + zip.ParallelDeflateThreshold.ToString());
                        // Buffer of 512 × 1024 = 524288 bytes for reading source files.
                        zip.BufferSize = (512) * 1024;
                        log.Trace("Buffer size: " + zip.BufferSize.ToString());

                        zip.SaveProgress += SaveProgress;

                        // The progress bar becomes visible before the files are listed and is
                        // hidden again in the completion handler.
                        this._wpfSubPaneHost.DynamicModelAttachmentManager.CircularProgressBarIsVisible = true;
                        this._wpfSubPaneHost.DynamicModelAttachmentManager.CircularProgressBarContent = LanguageDictionary.Current.Translate<string>("ZipDialogPreparingMsg", "Text");

                        // Counters are reset for this archive; SaveProgress reads them while the
                        // worker runs.
                        filesSaved = 0;
                        filesTotal = 0;

                        log.Info("Putting files into zip file...");
                        foreach (string content in pathes)
                        {
                            log.Debug("Adding file " + content + " to zip...");
                            log.Trace("Requesting file attributes of " + content + "...");
                            if ((File.GetAttributes(content) & FileAttributes.Directory) == FileAttributes.Directory)
                            {
                                log.Trace(content + " is an directory.");
                                // Counts files, not bytes, in the folder and all its subfolders;
                                // for example, a folder with 3 files plus one loose file gives a
                                // total of 4.
                                this.filesTotal += Directory.GetFiles(content, "*", SearchOption.AllDirectories).Length;
                                log.Trace($"Total size is {filesTotal} bytes.");
                                log.Debug("Adding " + content + " to zip as directory...");
                                // Folder entries are placed under the dropped folder's own name;
                                // loose files go to the archive root.
                                zip.AddDirectory(content, new DirectoryInfo(content).Name);
                            }
                            else
                            {
                                log.Trace(content + " is an file.");
                                this.filesTotal++;
                                log.Debug("Adding " + content + " to zip as file...");
                                zip.AddFile(content, "");
                            }
                        }

                        // Each mail gets its own temp folder, named after the mail's EntryID
                        // inside the application's local temp path.
                        var localTempPath = ApplicationPathController.GetAppDataLocalTempPath() + (inspector.CurrentItem as Outlook.MailItem).EntryID + "\\";
                        log.Debug("Creating temp directory to store zip file in...");
                        string pathFile = localTempPath + zipRootName + ".zip";
                        if (!Directory.Exists(localTempPath))
                        {
                            log.Trace("Createing directory " + localTempPath + "...");
                            Directory.CreateDirectory(localTempPath);
                        }

                        // Avoids overwriting an existing file: if "Docs.zip" exists, "Docs_1.zip"
                        // is tried, then "Docs_2.zip", and so on.
                        for (int i = 1; File.Exists(pathFile); i++)
                        {
                            pathFile = localTempPath + zipRootName + "_" + i + ".zip";
                        }

                        var workerZip = zip; // a later drop replaces the field while this worker runs
                        // Saving runs on the worker thread; SaveProgress events are raised there,
                        // too.
                        ZipWorker.DoWork += (sender, e) =>
                        {
                            log.Info("Saving zip file...");
                            if (workerZip != null)
                            {
                                workerZip.Save(pathFile);
                            }
                        };
                        // The captured archive is disposed and the progress UI is reset before the
                        // result is checked, so this happens on error, on cancellation and on
                        // success.
                        ZipWorker.RunWorkerCompleted += (sender, e) =>
                        {
                            log.Info("Zip file creation thread completed.");
                            workerZip?.Dispose();
                            this._wpfSubPaneHost.DynamicModelAttachmentManager.CircularProgressBarIsVisible = false;
                            this._wpfSubPaneHost.DynamicModelAttachmentManager.CircularProgressBarContent2 = "";
                            if (e.Error != null)
                            {
                                log.Error(e.Error, "Failed Zip background worker!");
                                // Errors are handed to the common exception handler on the UI
                                // dispatcher, and the file is not attached.
                                this._wpfSubPaneHost.Dispatcher.Invoke(new Action(() => { ControllerExceptionsStatic.ProcessException(e.Error); }));
                                return;
                            }

                            // Reads the field rather than the captured archive; it is null when
                            // SaveProgress handled a pending cancellation.
                            if (e.Cancelled || zip == null)
                            {
                                log.Debug("Zip file creation thread was canceled.");
                                return;
                            }

                            // The finished zip is attached through the dispatcher because the
                            // attachment list belongs to the UI.
                            this._wpfSubPaneHost.Dispatcher.Invoke(new Action(() =>
                            {
                                this._wpfSubPaneHost.DynamicModelAttachmentManager.AttachmentAdd(new AttachmentObj(pathFile));
                            }));
                        };

                        log.Trace("Starting thread for creating zip file...");

                        // Starts the save through the host's controller reference; from here the
                        // rest of the work happens in the handlers above.
                        this._wpfSubPaneHost.ControllerMailInspector.ZipWorker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while checking or preparing is logged and reported; files already
                // added to the attachment manager stay there.
                log.Error(ex, "Failed to process Zip!");
                ControllerExceptionsStatic.ProcessException(ex);
                return;
            }
        }
        /// <summary>
        /// Runs on the zip worker thread for each DotNetZip save event and turns the events into
        /// progress text on the attachment manager model.
        /// </summary>
        private void SaveProgress(object sender, SaveProgressEventArgs e)
        {
            // Cancellation is acted on at the next save event. The archive is disposed, but the
            // switch below still handles the current event.
            if (this.ZipWorker.CancellationPending)
            {
                log.Debug("Canceling save progress and disposing zipper...");
                e.Cancel = true;
                this.zip.Dispose();
                this.zip = null;
            }
            switch (e.EventType)
            {
                case ZipProgressEventType.Saving_Started:
                    log.Debug("Start Zip saving progress...");
                    break;
                case ZipProgressEventType.Saving_BeforeWriteEntry:
                    // Only file entries are counted, so folder entries do not push the counter
                    // past the file total.
                    if (!e.CurrentEntry.IsDirectory)
                    {
                        filesSaved++;
                    }
                    // Uses the library's entry count when no total was computed before saving.
                    if (this.filesTotal <= 0) this.filesTotal = e.EntriesTotal;
                    log.Trace($"Current file count for saving {filesSaved} of {filesTotal} total files.");
                    break;
                case ZipProgressEventType.Saving_EntryBytesRead:
                    this._wpfSubPaneHost.DynamicModelAttachmentManager.CircularProgressBarContent2 =
                        $"({filesSaved.ToString()}/{filesTotal.ToString()}) {Path.GetFileName(e.CurrentEntry.FileName)} {((e.BytesTransferred * 100) / e.TotalBytesToTransfer).ToString("0")}%";
                    log.Trace("Save state user output is: " + _wpfSubPaneHost.DynamicModelAttachmentManager.CircularProgressBarContent2);

                    break;
                case ZipProgressEventType.Saving_Completed:
                    log.Info("Successfully finished Zip saving progress.");
                    break;
            }
        }
        /// <summary>
        /// Called when zip thread should be cancled handy when transfer is canceled.
        /// </summary>
        public void CancelZipProcess()
        {
            // Only sets the pending flag; the save stops when SaveProgress next sees it.
            if (ZipWorker != null && this.ZipWorker.IsBusy)
            {
                log.Info("Canceling zip thread async...");
                this.ZipWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Methode wich passes the transfer window verification cpde to the corresponding mail object.
        /// </summary>
        /// <param name="vericode"></param>
        public void StoreVerification(String vericode)
        {
            log.Trace("Passing verification code to CryptshareInspectorSequenceObj...");
            // Requires a prior button press whose worker has created the sequence object; before
            // that the field is null.
            _cryInsSeqObj.StoreCryptshareVerification(vericode);
        }

        /// <summary>
        /// Stops deletes all attachemnt list entries and hides the add-in. 
        /// </summary>
        public void StopCryptshareSend(InspectorSubpaneHost form)
        {
            log.Trace("Stopping Cryptshare send process...");
            // Sets the flag before hiding, as SetSidePaneVisibility does when showing.
            form.IsVisible = false;
            form.Hide();

            _wpfSubPaneHost.DynamicModelAttachmentManager.IsCryptshareActive = false;
        }

        /// <summary>
        /// Returns:
        ///     true -> Everthing is alright!
        ///     false -> There is something wrong!
        /// </summary>
        /// <param name="accSetObj"></param>
        /// <returns></returns>
        private bool ValidateServerStatus(AccountSettingsObj accSetObj)
        {
            // Three checks run in order: license, compatibility and language packs. The first one
            // that fails shows an error box and returns false; a null result from the license or
            // compatibility call counts as passing.
            log.Info("Validating server satus ...");
            //########## Get license info ##############
            log.Debug("Check for valid license on serverside (" + accSetObj.ServerUrl + ") ...");
            var licenseInfo = ControllerServerIOStatic.ValidateServerLicense(ControllerServerIOStatic.GenerateClient(accSetObj));
            if (licenseInfo != null && !licenseInfo.ProductLicenseValid)
            {
                log.Warn("Check faild!");
                MessageBox.Show(LanguageDictionary.Current.Translate<string>("LicenseWarningText2", "Text"),
                LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
                return false;
            }

            //########## Check server compatibility ##############
            log.Debug("Check for add-in compatibility with given server (" + accSetObj.ServerUrl + ") ...");
            var response = ControllerServerIOStatic.CheckServerCompatibility(accSetObj.ServerUrl);
            if (response != null && response == false)
            {
                log.Warn("Check faild!");
                MessageBox.Show(LanguageDictionary.Current.Translate<string>("CompatibilityWarningText", "Text"),
                LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
                return false;
            }

            //########## Get supported Languages ##############

            log.Debug("Check for installed language packs on the given server (" + accSetObj.ServerUrl + ") ...");
            // Fails only when the language-pack request reports true and the account still has no
            // packs. The number 21 is passed as the message's format argument.
            if (ControllerServerIOStatic.GetLanguagePacksFromServerSync() && accSetObj.ServerLanguagePacks.Count <= 0)
            {
                log.Warn("Check faild!");
                MessageBox.Show(string.Format(LanguageDictionary.Current.Translate<string>("LanguagePackWarningText", "Text"), 21),
                LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Icondition specific
        /// </summary>
        /// <param name="condition"></param>
        public void AddCloseCondition(ICondition condition)
        {
            log.Info("Adding close condition...");
            // The list is created on first use, so a null list means no condition was ever added.
            if (CloseConditionList == null)
            {
                log.Debug("Creating new close condition list...");
                CloseConditionList = new List<ICondition>();
            }
            CloseConditionList.Add(condition);
        }
        public void RemoveCloseCondition(Type conditionType)
        {
            log.Info("Removing close condition...");
            if (CloseConditionList != null)
            {
                log.Debug("Trying to find close condition by type (conditionType)...");
                // Matches the exact runtime type, not subclasses, and removes at most the first
                // match per call.
                var condition = CloseConditionList.Find(x => x.GetType() == conditionType);
                if (condition != null)
                {
                    log.Debug("Removing close condition from list...");
                    CloseConditionList.Remove(condition);
                }
            }
        }

        /// <summary>
        /// Start conditions
        /// </summary>
        /// <param name="condition"></param>
        public void AddStartCondition(ICondition condition)
        {
            log.Info("Adding start condition...");
            if (StartConditionList == null)
            {
                log.Debug("Creating new start condition list...");
                StartConditionList = new List<ICondition>();
            }
            StartConditionList.Add(condition);
        }
        public void RemoveStartCondition(Type conditionType)
        {
            log.Info("Removing start condition...");
            if (StartConditionList != null)
            {
                log.Debug("Trying to find start condition by type (conditionType)...");
                // Same exact-type match as for close conditions; at most one entry is removed per
                // call.
                var condition = StartConditionList.Find(x => x.GetType() == conditionType);
                if (condition != null)
                {
                    log.Debug("Removing start condition from list...");
                    StartConditionList.Remove(condition);
                }
            }
        }
        /// <summary>
        /// Signature for a parameterless check that returns a ConditionResultValue.
        /// </summary>
        public delegate ConditionResultValue ConditionDelegate();

        /// <summary>
        /// Checks conditions which can't deactivate Cryptshare
        /// </summary>
        public ConditionResultValue CryptshareHasToStayActivated
        {
            get
            {
                log.Info("Checking if Cryptshare has to stay active...");
                // Returns null when no close condition was ever added. With an empty list, a
                // result is returned whose Condition flag keeps its initial value.
                ConditionResultValue ret = null;
                if (CloseConditionList != null)
                {
                    log.Trace("Creating new ConditionResultValue object...");
                    ret = new ConditionResultValue();
                    ret.ConditionType = ConditionType.CantDeactivateCondition;
                    //Go trough all condition delegates
                    log.Debug("Iterating throug close condition list...");
                    foreach (ICondition condition in CloseConditionList)
                    {
                        log.Debug("Evaluating condition...");
                        //Does the current condition is true?
                        ConditionResultValue cond = condition.Evaluate();
                        // Any true condition sets the overall flag; only the first message of each
                        // true condition is collected. For example, with two conditions of which
                        // one is true, one message results.
                        if (cond.Condition)
                        {
                            log.Debug("Condition return true with the follwoing condition message: " + cond.Message[0]);
                            ret.Condition = true;
                            ret.Message.Add(cond.Message[0]);
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Checks conditions which can't activate Cryptshare
        /// </summary>
        public ConditionResultValue CryptshareHasToStayDeactivated
        {
            get
            {
                log.Info("Checking if Cryptshare has to stay deactivated...");
                ConditionResultValue ret = null;
                // Mirrors the close-condition property but reads the start list and marks the
                // result as a can't-activate condition.
                if (StartConditionList != null)
                {
                    log.Trace("Creating new ConditionResultValue object...");
                    ret = new ConditionResultValue();
                    ret.ConditionType = ConditionType.CantActivateCondition;
                    //Go trough all condition delegates
                    log.Debug("Iterating throug start condition list...");
                    foreach (ICondition condition in StartConditionList)
                    {
                        log.Debug("Evaluating condition...");
                        //Does the current condition is true?
                        ConditionResultValue cond = condition.Evaluate();
                        // Each true start condition adds its first message, so the caller can show
                        // every reason at once.
                        if (cond.Condition)
                        {
                            log.Debug("Condition return true with the follwoing condition message: " + cond.Message[0]);
                            ret.Condition = true;
                            ret.Message.Add(cond.Message[0]);
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the current size of the attachments in megabyte.
        /// </summary>
        /// <returns>The size in MB</returns>
        public double GetCurrentAttachmentSizeInMB() {
            // Passed as a delegate to the size-threshold condition, so it is read at evaluation
            // time, not when the condition is created.
            log.Info("Getting current attachment size in Megabyte...");
            return _wpfSubPaneHost.DynamicModelAttachmentManager.GetSizeInMB();
        }

        #endregion
    }
}
