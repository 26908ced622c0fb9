/*
 * Drives an Outlook add-in's per-message email classification through state on the
 * PersistentDataModelEmailClassification singleton and AddinModule's ribbon menu.
 * ActivateEmailClassification must run first: it deserializes an XML file from the assembly's
 * folder into a new singleton, cleans its server URL keys with StringHelper.TrimURL and sets the
 * feature flag. For each inspector, ShowOrDeactivateEmailClassification resolves the sender's SMTP
 * address and maps it through the user accounts to a classification set. It then restores the
 * mail's stored classification or enables the ribbon menu, optionally preselecting an entry and
 * starting the Cryptshare send about 500 ms later. The activity check, the policy overlay and the
 * recipient filter then serve the send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;

using Cryptshare.API;

using NLog;

using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Models.EmailClassification;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;

using Microsoft.Office.Interop.Outlook;

using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom.Redemption;

namespace Brirotro.TelneVia.Controllers.EmailClasssification
{
    /// <summary>
    /// Apart from the cached HTML snippet, the class holds no state of its own. Every method reads
    /// or writes PersistentDataModelEmailClassification.Instance, which LoadClassificationXml
    /// replaces with a new object. A reference to Instance captured before a reload keeps pointing
    /// at the old object.
    /// </summary>
    internal class ControllerEmailClassificationStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        // Only used to optimize speed.
        private static string _htmlClassificationSnippet = "";

        /// <summary>
        /// Uses the given inspector, or Outlook's active inspector when inspector is null. The
        /// preselect flag only decides whether SetPreselectedClassification runs. Any exception is
        /// logged and swallowed, so callers get no failure signal and the ribbon keeps whatever
        /// state it had reached.
        /// </summary>
        public static void ShowOrDeactivateEmailClassification(object inspector = null, bool preselect = true)
        {
            _Inspector currentInspector = null;
            MailItem mailItem = null;
            try
            {
                log.Info("Started to Show or Deactivate Email Classification...");

                if (inspector != null)
                {
                    log.Trace("Parameter Inspector is not null");
                    currentInspector = (_Inspector)inspector;
                }
                else
                {
                    log.Trace("Parameter Inspector is null - getting the current active Inspector in OutlookApp...");
                    currentInspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                }
                mailItem = currentInspector.CurrentItem as MailItem;

                string activeMailAddress = "";

                // Address resolution tries three sources in order: the Sender resolved through
                // Redemption and the Exchange server, then the SMTP address of SendUsingAccount,
                // then RedemptionHelper's standard account. The address found here selects the
                // classification set.
                if (mailItem.Sender != null)
                {
                    activeMailAddress = RedemptionHelper.GetSmtpSenderAddressFromOutlookItemViaExchangeServer(mailItem);
                    log.Trace("Sender email adress: (" + activeMailAddress);
                }
                else if (mailItem.SendUsingAccount != null && !string.IsNullOrEmpty(mailItem.SendUsingAccount.SmtpAddress))
                {
                    activeMailAddress = mailItem.SendUsingAccount.SmtpAddress;
                    log.Trace("Getted Sender email adress from outlookMailItem.SendUsingAccount: (" + activeMailAddress);
                }
                else
                {
                    activeMailAddress = RedemptionHelper.GetStandardAccountSMTPAddress();
                    log.Warn("Failed to show or deactivate email classification. No email item account was found. Fallback to standard account {0}!", activeMailAddress);
                }

                // Overwritten on every call. It is null when the address has no user account or
                // the account's server has no set. In that case the stored ID below cannot match,
                // so the deactivate branch always runs.
                PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList = CheckForClassificationSourceBySmtpAddress(activeMailAddress);

                // Reads the classification ID saved on the mail item under the "Classification"
                // key; it is null when the item carries no such value.
                string email_classificationID = EmailDataHelper.GetCS4OPROPS<string>(mailItem, "Classification");
                if (email_classificationID != null)
                {
                    // Compares IDs ordinally and case-sensitively, unlike the case-insensitive
                    // PreselectionId lookup in SetPreselectedClassification.
                    // SelectedClassification is overwritten even when nothing matches, which
                    // leaves it null.
                    var classificationObj = PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList?.ClassificationSettingsList.FirstOrDefault(x => string.Equals(x.ID, email_classificationID));
                    PersistentDataModelEmailClassification.Instance.SelectedClassification = classificationObj;

                    if (classificationObj != null)
                    {
                        AddinModule.CurrentInstance.SetEmailClassificationButtons(
                            PersistentDataModelEmailClassification.Instance.SelectedClassification.ColorId,
                            PersistentDataModelEmailClassification.Instance.SelectedClassification.Label
                            );
                    }
                }

                // When the stored ID resolves to an entry, the menu's Enabled state is left
                // untouched. Otherwise the menu is enabled only if the sender maps to a
                // classification set.
                if (email_classificationID == null || PersistentDataModelEmailClassification.Instance.SelectedClassification == null)
                {
                    if (PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList != null)
                    {
                        log.Trace("Activate Classification Button List...");

                        // The preselection (which presses 'Send with Cryptshare') belongs to a window's first activation
                        if (preselect)
                            SetPreselectedClassification();
                        // Enabling the menu is also what lets IsClassificationActiveForThisRun
                        // pass its ribbon check for this mail.
                        ActivateClassificationButtonList();
                    } 
                    else
                    {
                        log.Trace("Deactivate Classification Button List...");

                        // With the menu disabled, IsClassificationActiveForThisRun returns false
                        // for this mail.
                        DeactivateClassificationButtonList();
                    }
                }


                log.Info("Finished to Show or Deactivate Email Classification.");
            }
            catch (System.Exception e)
            {
                log.Error(e, "Failed to show or deactivate Email classification!");
            }
            finally
            {
                // Releasing memory objects
                if (mailItem != null) { Marshal.ReleaseComObject(mailItem); }
                // A caller-supplied inspector is left for the caller to release; only the one
                // fetched from ActiveInspector is released here. The mail item reference is
                // released whenever one was obtained.
                if (inspector == null && currentInspector != null) { Marshal.ReleaseComObject(currentInspector); }
            }
        }

        public static EmailClassificationObj CheckForClassificationSourceBySmtpAddress(string smtp)
        {
            log.Info("Started to check for classification source by smtp adress '" + smtp + "'");

            var userAccount = PersistentDataModelUserSettings.Instance.UserAccounts.ToList().Find(x => x.EMailAddress.Equals(smtp, StringComparison.OrdinalIgnoreCase));
            EmailClassificationObj ReturnObj = null;
            if (userAccount != null)
            {
                log.Trace("UserAccount was found.");
                // On a dictionary, FirstOrDefault yields a default KeyValuePair with a null Value
                // when no key matches. That is why the check below tests Value rather than the
                // pair.
                var find_classObjList = PersistentDataModelEmailClassification.Instance.ListOfClassificationSets.FirstOrDefault(p => p.Key.Equals(userAccount.ServerUrl, StringComparison.OrdinalIgnoreCase));
                if (find_classObjList.Value != null)
                {
                    log.Trace("ListOfClassificationSets for UserAccount was found.");
                    ReturnObj = find_classObjList.Value;
                }
                else
                {
                    log.Warn("No classification list entry was found for url {0}!", userAccount.ServerUrl);
                }
            }
            else
            {
                log.Warn("No user account found for address {0}.", smtp);
            }

            log.Info("Finished to check for classification source by smtp adress '" + smtp + "'.");

            return ReturnObj;
        }

        /// <summary>
        /// Returns false without touching Instance when the file is absent. On success Instance is
        /// replaced by the deserialized object, so the active list, the selection and the feature
        /// flag take the XML's values or their constructor defaults. An exception raised after the
        /// replacement still returns false but leaves the new Instance in place.
        /// </summary>
        public static bool LoadClassificationXml()
        {
            try
            {
                log.Info("Started to load classification xml...");

                string filepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\CS4OutlookEmailClassifications.xml";
                if (!File.Exists(filepath))
                {
                    log.Debug("Failed to load classification xml. InstallationPathUserConf '" + filepath + "' was not found!");
                    return false;
                }

                using (FileStream fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                {
                    var xmlSerializer = new XmlSerializer(typeof(PersistentDataModelEmailClassification));
                    PersistentDataModelEmailClassification.Instance = (PersistentDataModelEmailClassification)xmlSerializer.Deserialize(fileStream);
                }

                // Edits a copy because removing and adding keys on the dictionary being enumerated
                // would throw InvalidOperationException.
                var newDict = new SerializableDictionary<string, EmailClassificationObj>(PersistentDataModelEmailClassification.Instance.ListOfClassificationSets);
                foreach (var item in PersistentDataModelEmailClassification.Instance.ListOfClassificationSets)
                {
                    var originalKey = item.Key;
                    var cleanedKey = StringHelper.TrimURL(originalKey);

                    // A key whose TrimURL form differs is moved to the cleaned key with its value
                    // kept; keys that are already clean stay as they are.
                    if (!originalKey.Equals(cleanedKey))
                    {
                        newDict.Remove(originalKey);
                        newDict.Add(cleanedKey, item.Value);

                        log.Info("Classification list key was cleaned up: {0} -> {1}.", originalKey, cleanedKey);
                    }
                }
                // CheckForClassificationSourceBySmtpAddress compares account ServerUrl values
                // against these cleaned keys.
                PersistentDataModelEmailClassification.Instance.ListOfClassificationSets = newDict;

                log.Info("Finished to load classification xml!");

                return true;
            }
            catch (System.Exception e)
            {
                log.Error(e, "Failed to load classification xml!");
                return false;
            }
        }

        /// <summary>
        /// The flag is set only after a successful load because LoadClassificationXml replaces
        /// Instance; a flag set earlier would be lost with the old object.
        /// </summary>
        public static void ActivateEmailClassification()
        {
            log.Info("Started to activate Email classification...");

            if (LoadClassificationXml())
            {
                PersistentDataModelEmailClassification.Instance.IsClassificationFeatureActive = true;
                LoadEmailClassificationButton();

                log.Info("Finished to activate Email classification!");
            }
            else
            {
                // Clears the flag on whichever Instance is current, which makes
                // IsClassificationActiveForThisRun return false from its first check.
                PersistentDataModelEmailClassification.Instance.IsClassificationFeatureActive = false;
                log.Info("Failed to activate Email classification. Classification XML could not be loaded properly. Setting IsClassificationFeatureActive to false");
            }
        }

        /// <summary>
        /// Requires a non-null ActiveClassificationObjectList; ShowOrDeactivateEmailClassification
        /// checks this before calling. Falling back to the first entry also needs a non-empty
        /// ClassificationSettingsList, because ElementAt(0) throws on an empty list. Priority runs
        /// as follows: the current selection if it belongs to the active list, then the entry whose
        /// ID equals PreselectionId ignoring case, then the first entry.
        /// </summary>
        public static void SetPreselectedClassification()
        {
            log.Info("Started to set preselected classification...");

            EmailClassificationSettingsObj pre_class = null;

            // Keeps the selected classification which was used before account switching.
            if (PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList.ClassificationSettingsList.Contains(PersistentDataModelEmailClassification.Instance.SelectedClassification))
            {
                pre_class = PersistentDataModelEmailClassification.Instance.SelectedClassification;

                log.Trace("Found classification ID# " + pre_class?.ID + ". Can be used after account switching.");
            }
            else if (PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList.PreselectionId != null)
            {
                pre_class = PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList.ClassificationSettingsList.Find(x => x.ID.Equals(PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList.PreselectionId, StringComparison.OrdinalIgnoreCase))
                    ?? PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList.ClassificationSettingsList.ElementAt(0);

                log.Trace("Found preselected classification ID# " + pre_class?.ID + ".");
            }
            else
            {
                pre_class = PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList.ClassificationSettingsList.ElementAt(0);

                log.Warn("Failed to match preselected id to actual classification list. First item will be selected.");
            }

            PersistentDataModelEmailClassification.Instance.SelectedClassification = pre_class;
            // The ribbon shows the chosen color and label before the delayed send starts.
            AddinModule.CurrentInstance.SetEmailClassificationButtons(PersistentDataModelEmailClassification.Instance.SelectedClassification.ColorId, PersistentDataModelEmailClassification.Instance.SelectedClassification.Label);

            // setup timer
            Timer timer = new Timer();
            // Timer here is System.Windows.Forms.Timer, whose Tick runs on the UI thread through
            // the message loop. Attaching the handler after Start therefore still catches the
            // first tick. Stopping inside the handler makes it fire once, about 500 ms after
            // control returns to the loop.
            timer.Interval = 500;
            log.Trace(string.Format("Start Timer with interval {0} ms", timer.Interval));
            timer.Start();
            timer.Tick += (object t, EventArgs args) =>
            {
                timer.Stop();
                log.Trace("Stop Timer and fire StartSendWithCryptshare()!");
                AddinModule.CurrentInstance.StartSendWithCryptshare(null, null);
            };

            log.Info("Finished to set preselected classification!");
        }

        /// <summary>
        /// Overlays the chosen classification onto the transfer policy object, changing
        /// emailClaPolObj in place. Most settings come as a value plus Changeable and Visible
        /// flags, and a null classification field keeps the policy's current value.
        /// </summary>
        public static void RecorrectDynamicModelTransferDialogByClassificationSetting(WrapperPolicyObj emailClaPolObj, EmailClassificationSettingsObj classificationObj)
        {
            log.Info("Started to recorrect dynamic model transfer dialog by classification setting...");

            // For example, EncryptedMessageForced = true with ForceConfidentialMessage = false
            // yields true, while EncryptedMessageForced = null leaves it false.
            emailClaPolObj.ForceConfidentialMessage = classificationObj.EncryptedMessageForced ?? emailClaPolObj.ForceConfidentialMessage;
            emailClaPolObj.AllowConfidentialMessage = classificationObj.EncryptedMessageForcedChangeable ?? emailClaPolObj.AllowConfidentialMessage;
            emailClaPolObj.AllowConfidentialMessageVisible = classificationObj.EncryptedMessageForcedVisible ?? emailClaPolObj.AllowConfidentialMessageVisible;

            log.Trace($"ForceConfidentialMessage: {emailClaPolObj.ForceConfidentialMessage}");
            log.Trace($"AllowConfidentialMessage: {emailClaPolObj.AllowConfidentialMessage}");
            log.Trace($"AllowConfidentialMessageVisible: {emailClaPolObj.AllowConfidentialMessageVisible}");

            emailClaPolObj.EncryptedSubject = classificationObj.EncryptedSubjectForced ?? emailClaPolObj.EncryptedSubject;
            emailClaPolObj.EncryptedSubjectChangeable = classificationObj.EncryptedSubjectForcedChangeable ?? emailClaPolObj.EncryptedSubjectChangeable;
            emailClaPolObj.EncryptedSubjectVisible = classificationObj.EncryptedSubjectForcedVisible ?? emailClaPolObj.EncryptedSubjectVisible;

            log.Trace($"EncryptedSubject: {emailClaPolObj.EncryptedSubject}");
            log.Trace($"EncryptedSubjectChangeable: {emailClaPolObj.EncryptedSubjectChangeable}");
            log.Trace($"EncryptedSubjectVisible: {emailClaPolObj.EncryptedSubjectVisible}");

            // The names differ between the two objects here and below: ConfirmDelivery feeds
            // DownloadNotification and RetentionPeriod feeds StorageDuration.
            emailClaPolObj.DownloadNotification = classificationObj.ConfirmDelivery ?? emailClaPolObj.DownloadNotification;
            emailClaPolObj.DownloadNotificationChangeable = classificationObj.ConfirmDeliveryChangeable ?? emailClaPolObj.DownloadNotificationChangeable;
            emailClaPolObj.DownloadNotificationVisible = classificationObj.ConfirmDeliveryVisible ?? emailClaPolObj.DownloadNotificationVisible;

            log.Trace($"DownloadNotification: {emailClaPolObj.DownloadNotification}");
            log.Trace($"DownloadNotificationChangeable: {emailClaPolObj.DownloadNotificationChangeable}");
            log.Trace($"DownloadNotificationVisible: {emailClaPolObj.DownloadNotificationVisible}");

            emailClaPolObj.ShowFilenames = classificationObj.ShowFileNames ?? emailClaPolObj.ShowFilenames;
            emailClaPolObj.ShowFilenamesChangeable = classificationObj.ShowFileNamesChangeable ?? emailClaPolObj.ShowFilenamesChangeable;
            emailClaPolObj.ShowFilenamesVisible = classificationObj.ShowFileNamesVisible ?? emailClaPolObj.ShowFilenamesVisible;

            log.Trace($"ShowFilenames: {emailClaPolObj.ShowFilenames}");
            log.Trace($"ShowFilenamesChangeable: {emailClaPolObj.ShowFilenamesChangeable}");
            log.Trace($"ShowFilenamesVisible: {emailClaPolObj.ShowFilenamesVisible}");

            emailClaPolObj.ShowZipContent = classificationObj.ShowZipContentClassification ?? emailClaPolObj.ShowZipContent;
            emailClaPolObj.ShowZipContentChangeable = classificationObj.ShowZipContentClassificationChangeable ?? emailClaPolObj.ShowZipContentChangeable;
            emailClaPolObj.ShowZipContentVisible = classificationObj.ShowZipContentClassificationVisible ?? emailClaPolObj.ShowZipContentVisible;

            log.Trace($"ShowZipContent: {emailClaPolObj.ShowZipContent}");
            log.Trace($"ShowZipContentChangeable: {emailClaPolObj.ShowZipContentChangeable}");
            log.Trace($"ShowZipContentVisible: {emailClaPolObj.ShowZipContentVisible}");

            emailClaPolObj.RecipientLanguage = classificationObj.RecipientLanguage ?? emailClaPolObj.RecipientLanguage;
            emailClaPolObj.RecipientLanguageChangeable = classificationObj.RecipientLanguageChangeable ?? emailClaPolObj.RecipientLanguageChangeable;
            emailClaPolObj.RecipientLanguageVisible = classificationObj.RecipientLanguageVisible ?? emailClaPolObj.RecipientLanguageVisible;

            log.Trace($"RecipientLanguage: {emailClaPolObj.RecipientLanguage}");
            log.Trace($"RecipientLanguageChangeable: {emailClaPolObj.RecipientLanguageChangeable}");
            log.Trace($"RecipientLanguageVisible: {emailClaPolObj.RecipientLanguageVisible}");

            emailClaPolObj.StorageDuration = classificationObj.RetentionPeriod ?? emailClaPolObj.StorageDuration;
            emailClaPolObj.StorageDurationChangeable = classificationObj.RetentionPeriodChangeable ?? emailClaPolObj.StorageDurationChangeable;
            emailClaPolObj.StorageDurationVisible = classificationObj.RetentionPeriodVisible ?? emailClaPolObj.StorageDurationVisible;

            log.Trace($"StorageDuration: {emailClaPolObj.StorageDuration}");
            log.Trace($"StorageDurationChangeable: {emailClaPolObj.StorageDurationChangeable}");
            log.Trace($"StorageDurationVisible: {emailClaPolObj.StorageDurationVisible}");

            // Keeps only the policy's modes that the classification also lists, in the policy's
            // order. For example, policy [A,B,C] with classification [B,C,D] gives [B,C]. A null
            // list on either side skips the filter, while an empty classification list removes
            // every mode.
            if (emailClaPolObj.AllowedStandardPasswordModes != null && classificationObj.PasswordModeClassificationIntermediate != null)
            {
                var passwordModes = emailClaPolObj.AllowedStandardPasswordModes.ToList();
                // Loops over a copy because removing from the list being enumerated would throw.
                foreach(var mode in passwordModes.ToList())
                {
                    if(!classificationObj.PasswordModeClassificationIntermediate.Contains(mode))
                    {
                        passwordModes.Remove(mode);
                    }
                }
                emailClaPolObj.AllowedStandardPasswordModes = passwordModes.ToArray();

                for(int i = 0; i < passwordModes.Count; i++)
                {
                    log.Trace($"AllowedStandardPasswordModes #{i+1}: {passwordModes[i]}");
                }
            }

            // Unlike the settings above, these are not keep-when-null. ShowInfoText falls back to
            // false, and the text, color and label are copied even when null.
            emailClaPolObj.ShowInfoText = classificationObj.ShowInfoText ?? false;
            emailClaPolObj.DescriptionText = classificationObj.DescriptionText;
            emailClaPolObj.ColorId = classificationObj.ColorId;
            emailClaPolObj.ClassificationLabel = classificationObj.Label;

            log.Trace($"ShowInfoText: {emailClaPolObj.ShowInfoText}");
            log.Trace($"DescriptionText: {emailClaPolObj.DescriptionText}");
            log.Trace($"ColorId: {emailClaPolObj.ColorId}");
            log.Trace($"ClassificationLabel: {emailClaPolObj.ClassificationLabel}");

            // Reset to false when the classification leaves it null, discarding any earlier policy
            // value.
            emailClaPolObj.SkipTransferDialog = classificationObj.SkipTransferDialog ?? false;

            log.Trace($"SkipTransferDialog: {emailClaPolObj.SkipTransferDialog}");

            // The SMS gateway triple returns to the keep-when-null rule.
            emailClaPolObj.UseSmsGateway = classificationObj.UseSmsGateway ?? emailClaPolObj.UseSmsGateway;
            emailClaPolObj.UseSmsGatewayChangeable = classificationObj.UseSmsGatewayChangeable ?? emailClaPolObj.UseSmsGatewayChangeable;
            emailClaPolObj.UseSmsGatewayVisible = classificationObj.UseSmsGatewayVisible ?? emailClaPolObj.UseSmsGatewayVisible;

            log.Trace($"UseSmsGateway: {emailClaPolObj.UseSmsGateway}");
            log.Trace($"UseSmsGatewayChangeable: {emailClaPolObj.UseSmsGatewayChangeable}");
            log.Trace($"UseSmsGatewayVisible: {emailClaPolObj.UseSmsGatewayVisible}");

            log.Info("Finished to recorrect dynamic model transfer dialog by classification setting!");
        }

        public static void LoadEmailClassificationButton()
        {
            log.Info("Start to Load Email Classification Button...");

            AddinModule.CurrentInstance.LoadEmailClassificationButton();
        }

        public static void DeactivateClassificationButtonList()
        {
            log.Info("Deactivating Classification Button List...");

            // Deactivate the Ribbon items when opening a mail that contains neither the prop field nor one matches a known account.
            AddinModule.CurrentInstance.adxRibbonMenu_EmailClassification.Enabled = false;
        }

        public static void ActivateClassificationButtonList()
        {
            log.Info("Activating Classification Button List...");

            // Activate the Ribbon items when opening a mail that contains the props field or one matches a known account.
            AddinModule.CurrentInstance.adxRibbonMenu_EmailClassification.Enabled = true;
        }

        /// <summary>
        /// Crossreferencing neccessary objects to determine wether classification shall be used or not.
        /// </summary>
        public static bool IsClassificationActiveForThisRun()
        {
            // Gates are checked in order, and the first failing one returns false. They are the
            // feature flag, an enabled classification menu, a selected classification and a
            // non-zero ColorId. The last is the selection's UseCryptshare, where any value other
            // than false passes, so on a nullable flag null counts as active.
            bool isActive = false;

            try
            {
                if (!PersistentDataModelEmailClassification.Instance.IsClassificationFeatureActive)
                {
                    return isActive;
                }
                if (!AddinModule.CurrentInstance.adxRibbonMenu_EmailClassification.Enabled)
                {
                    return isActive;
                }
                if (PersistentDataModelEmailClassification.Instance.SelectedClassification == null)
                {
                    return isActive;
                }
                if (PersistentDataModelEmailClassification.Instance.SelectedClassification.ColorId == 0)
                {
                    return isActive;
                }
                if (PersistentDataModelEmailClassification.Instance.SelectedClassification.UseCryptshare != false)
                {
                    isActive = true;
                    return isActive;
                }

                return isActive;
            }
            catch (System.Exception e)
            {
                // An exception leaves isActive at false, which the finally block logs before the
                // final return.
                log.Error(e, "Failed to check if is classification active for this run!");
            }
            finally
            {
                log.Debug($"Is Classification for this run: {isActive}");
            }
            return isActive;
        }

        public static string GetClassificationHtmlSnippet()
        {
            log.Debug("Started to get the classification html snippet...");

            // Loaded only while the cache is empty. If the loader returns null or an empty string,
            // the next call tries again.
            if (String.IsNullOrEmpty(_htmlClassificationSnippet))
            {
                _htmlClassificationSnippet = ControllerSystemIOStatic.LoadHtmlElementFromFile("ClassificationNotificationElement.html");
            } else
            {
                log.Warn("Classification html snippet is empty!");
            }

            return _htmlClassificationSnippet;
        }

        /// <summary>
        /// Checks the lists to get a list of all faild recipients to inform the user.
        /// </summary>
        public static List<string> GetFaildRecipients(List<string> recipients, List<string> whiteList = null, List<string> blackList = null)
        {
            log.Info("Started to get faild recipients...");

            var full_list = new List<string>(recipients);
            var whitelist_match = new List<string>();
            var blacklist_match = new List<string>();
            var blackWhitelist_match = new List<string>();

            // Without either list no recipient can fail, so an empty list is returned.
            if (ListExtensions.IsNullOrEmpty(blackList) && ListExtensions.IsNullOrEmpty(whiteList))
            {
                log.Debug("No faild recipients were found!");
                return new List<string>();
            }

            if (whiteList != null && whiteList.Count > 0)
            {
                log.Trace($"Whitelist entries found. Whitelist count: ${whiteList.Count}");

                foreach (var entry in whiteList)
                {
                    // An address matched by several entries is added more than once; the Except
                    // below ignores such duplicates.
                    whitelist_match.AddRange(full_list.Where(x => x.ToLower().EndsWith(entry.ToLower())).ToList());
                }

                // remove allowed domain entries
                if (ListExtensions.IsNullOrEmpty(blackList))
                {
                    log.Debug("No blacklist entries found, only whitelist entries were found.");
                    // Except also removes duplicate recipients from the result.
                    return full_list.Except(whitelist_match).ToList();
                }
                //Black and Whitelist!
                else
                {
                    // Each non-whitelisted address becomes a pattern of its own, so in the loop
                    // below it matches itself alongside the real blacklist suffixes.
                    blacklist_match = full_list.Except(whitelist_match).ToList();
                }
            }

            // blackList is non-null here: if the whitelist was empty, the early return guarantees
            // a blacklist, and a whitelist-only call has already returned.
            var black_and_white = blackList.Concat(blacklist_match).ToList();

            foreach (string entry in recipients)
            {
                // Walks the original recipients, so the result keeps their order and lists each
                // address once.
                if (black_and_white.Exists(x => entry.ToLower().EndsWith(x.ToLower())))
                {
                    if (!blackWhitelist_match.Contains(entry))
                        blackWhitelist_match.Add(entry);
                }
            }

            full_list = blackWhitelist_match;
            log.Debug($"Failed recipents count: {full_list.Count}");
            return full_list;

        }
    }
}
