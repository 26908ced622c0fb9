/*
 * Builds the notification mails for recipients and the sent-item copy for the sender from mail
 * templates fetched through ControllerServerIOStatic, then fills in the parts that only the client
 * knows. For notifications, recipients are split into up to three address groups:
 * QUICK-established recipients, SMS-password recipients and everyone else. Each group gets its own
 * set of template replacements, and all groups are requested in one call. The sent item uses a
 * single fixed group. Both results pass through ReplaceClientReplacements, which inserts the
 * mail's head, message body and classification. GenerateRecipientTemplate takes the notification
 * result and picks and completes one recipient's template. TrimListTo and
 * CreateTrimmedListFromFileList shorten the file and zip lists to the configured maximums.
 */
using Cryptshare.API;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Brirotro.TelneVia.Controllers.EmailClasssification;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using System.Runtime.Caching;
using MethodTimeLogger;
using Tomers.WPF.Localization;
using System.Web;
using Redemption;

namespace Brirotro.TelneVia.Custom.Main
{
    /// <summary>
    /// The only state is the shared logger; the results otherwise depend on the arguments and on
    /// the PersistentDataModelUserSettings and DynamicDataModelSettings singletons at call time.
    /// </summary>
    internal static class TemplateFactoryServer
    {
        // HEAD REPLACEMENTS
        // Do not translate these!!!
        private const string CLIENT_HEAD_REPLACEMENT = "<!-- CUSTOM_STYLE_PLACEHOLDER -->";

        // BODY REPLACEMENTS
        // Do not translate these!!
        private const string CLIENT_MESSAGE_REPLACEMENT = "$message";

        // CLASSIFICATION REPLACEMENTS
        // Do not translate these!!
        private const string CLIENT_CLASSIFICATION_REPLACEMENT = "$classification";

        /// <summary>
        /// These markers arrive inside the HTML classification snippet and are filled by
        /// ReplaceClassificationReplacements, where a non-empty override from the classification
        /// settings beats the derived value.
        /// </summary>
        public const string CLIENT_CLASSIFICATION_NAME_REPLACEMENT = "{{CLASSIFICATION_NAME}}";
        public const string CLIENT_CLASSIFICATION_DESCRIPTION_REPLACEMENT = "{{CLASSIFICATION_DESCRIPTION}}";
        public const string CLIENT_CLASSIFICATION_MAIN_COLOR_REPLACEMENT = "{{CLASSIFICATION_MAIN_COLOR}}";
        public const string CLIENT_CLASSIFICATION_SECONDARY_COLOR_REPLACEMENT = "{{CLASSIFICATION_SECONDARY_COLOR}}";
        public const string CLIENT_CLASSIFICATION_TEXT_COLOR_REPLACEMENT = "{{CLASSIFICATION_TEXT_COLOR}}";

        // PHONE NUMBER REPLACEMENTS
        // Do not translate these!!
        private const string CLIENT_SMS_NUMBER_REPLACEMENT = "{{PHONE_NUMBER}}";

        /// <summary>
        /// Not readonly because SwitchToNullLogger replaces it.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns one rendered template per recipient group, keyed by that group's address set.
        /// The keys are new HashSet instances, which compare by reference, so adding several groups
        /// never causes a duplicate-key error even when their contents overlap.
        /// </summary>
        public static IDictionary<ICollection<string>, string> PrepareEmailTemplateNotification(RecipientsTypeObj recipients, ObservableCollection<AttachmentObj> attachmentList, AccountSettingsObj accSettingsObj, TransferSettingsObj transSetObj, TransferUploadInfoObj transInfObj, string subject, string body, int bodyFormat, IDictionary<string, QuickConnectionState> quickConnectionUserStates)
        {
            _logger.Info("Starting to prepare the notification mail template...");
            _logger.Debug($"Template body format is '{bodyFormat}'.");

            // Processing for template.
            var templateArgs = new Dictionary<ICollection<string>, ICollection<TemplateReplacement>>();

            // this var contains all recipients where the template based on the bodyFormat needs to be generated
            var formatSpecificRecipientsSmtpToLower = recipients.AllRecipients.Select(r => r.ToLower()).ToList();

            // The SMS group comes from the selected address-book entries, not from
            // recipients.AllRecipients, so it can hold addresses that the general list lacks.
            var htmlSpecificRecipientsSmtpToLower = GetAllSmsRecipients(transSetObj, transInfObj);

            // If there are QUICK recipients, the template needs to be adjusted and called with its own replacement block (second block)
            // Applies if at least one recipient's QUICK key is enabled
            if (transInfObj.QuickEnabledRecipients.Any(x => x.Value))
            {
                var allQuickEstablishedSmtpToLower = GetAllQuickEstablishedRecipients(quickConnectionUserStates);
                // && binds tighter than ||, so QUICK applies for a pure QUICK transfer, or when a
                // password is used and at least one recipient is established. Example: one
                // Established and one other recipient with SendWithoutPassword gives false, so
                // both stay in the general group.
                if ((IsPureQuickTransfer(quickConnectionUserStates) || transSetObj.PasswordOption != PasswordOptions.SendWithoutPassword && allQuickEstablishedSmtpToLower.Count > 0)
                )
                {
                    // Same replacements as the general group, except that SecurityMode is "QUICK"
                    // instead of the password literal.
                    var quickTemplateReplacementHashSet = CreateGeneralTemplateReplacementHashSet(accSettingsObj, attachmentList, transSetObj, transInfObj, recipients, subject, "QUICK");

                    templateArgs.Add(new HashSet<string>(allQuickEstablishedSmtpToLower), quickTemplateReplacementHashSet);

                    // Established recipients leave the general group only. The SMS set is not
                    // filtered by them, so one address can sit in both the QUICK and the SMS keys.
                    formatSpecificRecipientsSmtpToLower = formatSpecificRecipientsSmtpToLower.Except(allQuickEstablishedSmtpToLower).ToList();
                }
            }

            // filter out all html specific recipients and build the template for the rest
            formatSpecificRecipientsSmtpToLower = formatSpecificRecipientsSmtpToLower.Except(htmlSpecificRecipientsSmtpToLower).ToList();
            // Built even when the general group ends up empty, because the SMS group uses it as
            // its base.
            var generalTemplateReplacementHashSet = CreateGeneralTemplateReplacementHashSet(accSettingsObj, attachmentList, transSetObj, transInfObj, recipients, subject, PasswordOptionsToTemplateLiteral(transSetObj.PasswordOption));
            if (formatSpecificRecipientsSmtpToLower.Count > 0)
            {
                templateArgs.Add(new HashSet<string>(formatSpecificRecipientsSmtpToLower), generalTemplateReplacementHashSet);
            }

            if (htmlSpecificRecipientsSmtpToLower.Count > 0)
            {
                // The SMS group gets a copy of the general set plus PasswordSentViaSms, so the
                // general group's set stays unchanged.
                templateArgs.Add(new HashSet<string>(htmlSpecificRecipientsSmtpToLower), AddSmsTemplateReplacementToHashSet(generalTemplateReplacementHashSet));
            }

            // Every body format other than olFormatPlain requests the HTML template; the language
            // is the recipient language.
            return ReplaceClientReplacements(
                ControllerServerIOStatic.GetMailTemplateFromServer(
                    ControllerServerIOStatic.GenerateClient(accSettingsObj),
                    "recipient",
                    bodyFormat == (int)rdoBodyFormat.olFormatPlain ? EmailFormat.PlainText : EmailFormat.HTML,
                    transSetObj.RecipientLang,
                    templateArgs), body, bodyFormat, transSetObj);
        }

        /// <summary>
        /// Keys are returned unchanged. Except in PrepareEmailTemplateNotification compares them
        /// with lowercased addresses, so only lowercase keys remove a recipient from the general
        /// group.
        /// </summary>
        public static List<string> GetAllQuickEstablishedRecipients(IDictionary<string, QuickConnectionState> quickConnectionUserStates)
        {
            _logger.Debug("Getting all QUICK established recipients...");
            var result = quickConnectionUserStates.Where(r => r.Value == QuickConnectionState.Established).Select(r => r.Key).ToList();
            _logger.Debug($"Count is: {result.Count}");
            return result;
        }

        /// <summary>
        /// True when every entry is Established; an empty dictionary also gives true, since 0
        /// equals 0.
        /// </summary>
        public static bool IsPureQuickTransfer(IDictionary<string, QuickConnectionState> quickConnectionUserStates)
        {
            var result = GetAllQuickEstablishedRecipients(quickConnectionUserStates).Count == quickConnectionUserStates.Count;
            _logger.Debug($"Is pure QUICK transfer: {result}");
            return result;
        }

        private static List<string> GetAllSmsRecipients(TransferSettingsObj transSetObj, TransferUploadInfoObj transInfObj)
        {
            _logger.Debug("Getting all SMS recipients...");

            // The settings checks don't depend on the entry, so they keep either every selected
            // entry or none. Entries without an SMTP address are dropped.
            var result = transInfObj.RecipientListAddressBookEntries
                .Where(x =>
                    x.IsSelected &&
                    PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ActivateSmsGatewayFeature &&
                    transSetObj.PasswordOption != PasswordOptions.SendWithoutPassword &&
                    transSetObj.SendPasswordViaSmsGateway)
                .Select(y => y.SmtpAddress)
                .Where(z => z != null)
                .ToList();

            _logger.Debug($"Count is: {result.Count}");
            return result.ToLower();
        }

        /// <summary>
        /// securityMode goes straight into the SecurityMode placeholder. Boolean flags such as
        /// ShowClassificationAbove are added only when set, and never with a false value.
        /// </summary>
        private static HashSet<TemplateReplacement> CreateGeneralTemplateReplacementHashSet(AccountSettingsObj accSettingsObj, ObservableCollection<AttachmentObj> attachmentList, TransferSettingsObj transSetObj, TransferUploadInfoObj transInfObj, RecipientsTypeObj recipients, string subject, string securityMode)
        {
            _logger.Info("Creating general replacement hash set for email template...");

            var tempHashSet = new HashSet<TemplateReplacement>();

            // With encryption on, MessageBody is left out, so the template is not asked to place
            // the message text.
            if (transSetObj.EncryptMessage == false)
            {
                tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.MessageBody, CLIENT_MESSAGE_REPLACEMENT));
            }

            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.TrackingId, transInfObj.TrackingId));
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.SenderName, accSettingsObj.FullName));
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.SenderEmail, accSettingsObj.EMailAddress));
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.SenderPhone, accSettingsObj.SenderPhone));
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.ServerUrl, accSettingsObj.ServerUrl));
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.ExpirationDate, transSetObj.DateRetentionPeriod.ToShortDateString()));
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.MessageSubject, subject));
            // The reply link is built from the sender's own address, so the recipient's reply
            // upload is addressed to the sender.
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.ReplyUrl, CreateReplyLink(accSettingsObj.ServerUrl, accSettingsObj.EMailAddress, subject)));
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.SecurityMode, securityMode));

            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.ListRecipientsTO, recipients.RecipientsTO));
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.ListRecipientsCC, recipients.RecipientsCC));

            // The null-conditional chain means that a missing TransferClassification just skips
            // the flag.
            if (transSetObj?.TransferClassification?.ShowClassificationInNotificationMailAbove == true)
            {
                tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.ShowClassificationAbove, "true"));
            }

            if (transSetObj?.TransferClassification?.ShowClassificationInNotificationMailBelow == true)
            {
                tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.ShowClassificationBelow, "true"));
            }

            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.OmitCharsetInMetaTag, "true"));

            // Custom CSS Style Replacement
            tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.StyleReplacement, "true"));

            if (transSetObj.ShowNameOfAttachments == true)
            {
                // When EncryptMessage is set, the last file name survives the trim; see
                // TrimListTo.
                var resultList = attachmentList.Select(x => x.FileName).ToList().TrimListTo(
                    PersistentDataModelUserSettings.Instance.MaximumAttachedFilesToList,
                    transSetObj.EncryptMessage,
                    transSetObj.RecipientLang).ToList();

                if (transSetObj.ShowZipContent)
                {
                    // Loops over a copy, so changes to the observable collection meanwhile do not
                    // break the enumeration.
                    foreach (var item in new List<AttachmentObj>(attachmentList))
                    {
                        // EndsWith here is case-sensitive, so a name ending in ".ZIP" is not
                        // expanded.
                        if (item.FileName.EndsWith(".zip"))
                        {
                            List<string> zipItems = null;
                            try
                            {
                                // Any failure reading the archive is only traced and leaves
                                // zipItems null, so that archive is listed without its contents.
                                // This includes a null list, which CreateTrimmedListFromFileList
                                // rejects.
                                var zipList = ControllerSystemIOStatic.GetZipContent(item.FilePath);
                                zipList?.Sort();

                                // Add text "... and more" to list and display them in templal / email notification / sent Item
                                zipItems = CreateTrimmedListFromFileList(zipList, PersistentDataModelUserSettings.Instance.MaximumZipItemsToList);
                            }
                            catch (Exception e)
                            {
                                _logger.Trace(e, "Failed to get the zip content!");
                            }

                            if (zipItems != null)
                            {
                                // Example: 4 names in resultList and 3 zip entries against a
                                // maximum of 10 gives 7, so the entries go right after the
                                // archive's name. With 8 entries the sum is 12, and all of them
                                // are dropped rather than trimmed.
                                if (zipItems.Count + resultList.Count <= PersistentDataModelUserSettings.Instance.MaximumAttachedFilesToList)
                                {
                                    resultList.InsertRange(resultList.IndexOf(item.FileName) + 1, zipItems);
                                }
                                else
                                {
                                    _logger.Trace($"Zip-Content with {zipItems.Count} items not appended to resultList.");
                                }
                            }

                        }
                    }
                }

                tempHashSet.Add(new TemplateReplacement(NotificationMailPlaceHolder.ListFiles, resultList));
            }

            return tempHashSet;
        }

        /// <summary>
        /// Only SendWithoutPassword yields text; every other option leaves SecurityMode empty.
        /// </summary>
        private static string PasswordOptionsToTemplateLiteral(PasswordOptions passwordOption) => passwordOption == PasswordOptions.SendWithoutPassword ? "No password required" : "";

        /// <summary>
        /// UrlEncode turns spaces into "+" and "@" into "%40". "Re%3a+" decodes to "Re: ", so a
        /// subject "Hi there" becomes "Re%3a+Hi+there".
        /// </summary>
        internal static string CreateReplyLink(string serverUrl, string recipientSmtp, string subject) => $"{serverUrl}/upload?to={HttpUtility.UrlEncode(recipientSmtp)}&notificationSubject=Re%3a+{HttpUtility.UrlEncode(subject)}";

        /// <summary>
        /// Builds the sent item's revocation link from the server URL, the encoded sender address
        /// and the tracking id.
        /// </summary>
        private static string CreateRevokeLink(string serverUrl, string senderSmtp, string trackingId) => $"{serverUrl}/revoke?senderAddress={HttpUtility.UrlEncode(senderSmtp)}&trackingId={trackingId}";

        /// <summary>
        /// Returns a new set; the argument keeps its original members.
        /// </summary>
        private static HashSet<TemplateReplacement> AddSmsTemplateReplacementToHashSet(HashSet<TemplateReplacement> hashSet)
        {
            _logger.Debug("Adding sms replacements to hash set...");
            return new HashSet<TemplateReplacement>(hashSet)
            {
                new TemplateReplacement(NotificationMailPlaceHolder.PasswordSentViaSms, "true")
            };
        }

        /// <summary>
        /// Builds the sender's sent-item copy. One replacement set goes under the fixed key
        /// "sentitembody" and is requested as the "sender" template in the UI language, not the
        /// recipient language.
        /// </summary>
        public static IDictionary<ICollection<string>, string> PrepareEmailTemplateSentItem(string subject, string body, int bodyFormat, AccountSettingsObj accSetObj, ObservableCollection<AttachmentObj> fileList, TransferSettingsObj transSetObj, TransferUploadInfoObj transInfObj)
        {
            _logger.Info("Starting to prepare the sent mail template...");
            _logger.Debug($"Template body format is '{bodyFormat}'.");

            var templateArgs = new Dictionary<ICollection<string>, ICollection<TemplateReplacement>>();

            var tempHashSetSendItem = new HashSet<TemplateReplacement>();

            // Unlike GetAllSmsRecipients, this flags the whole mail as soon as any address-book
            // entry is selected and the SMS settings allow it.
            if (
                transInfObj.RecipientListAddressBookEntries.Any(x => x.IsSelected) &&
                PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ActivateSmsGatewayFeature &&
                transSetObj.PasswordOption != PasswordOptions.SendWithoutPassword &&
                transSetObj.SendPasswordViaSmsGateway
                )
            {
                tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.PasswordSentViaTextMessage, "true"));
            }

            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.ExpirationDate, transSetObj.DateRetentionPeriod.ToShortDateString()));
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.TrackingId, transInfObj.TrackingId));
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.ListFiles, fileList.Select(x => x.FileName).ToList().TrimListTo(
                PersistentDataModelUserSettings.Instance.MaximumAttachedFilesToList,
                transSetObj.EncryptMessage,
                transSetObj.RecipientLang).ToList()));
            // A null subject becomes an empty string.
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.MessageSubject, subject ?? ""));

            // storePasswords is read per account, keyed by the sender address.
            if (DynamicDataModelSettings.Instance.GetDictValue<bool>(accSetObj.EMailAddress, "storePasswords"))
            {
                tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.PasswordArchived, "true"));
            }

            // The lowercased enum name, unlike the notification's literal or "QUICK".
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.SecurityMode, transSetObj.PasswordOption.ToString().ToLower()));
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.RecipientLanguage, transSetObj.RecipientLang));
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.ServerUrl, accSetObj.ServerUrl));

            if (transSetObj.NotifyAboutDownload)
            {
                tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.WillNotify, "true"));
            }

            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.RevocationUrl, CreateRevokeLink(accSetObj.ServerUrl, transInfObj.SenderSmtpAddress, transInfObj.TrackingId)));
            // "g" is the culture's short date plus short time pattern. An unknown UILanguage name
            // makes new CultureInfo throw.
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.ProvisionDate, transInfObj.SentDateStop.ToString("g", new CultureInfo(PersistentDataModelUserSettings.Instance.UILanguage))));

            // Identifier for raw HTML, which is generated and presented in Sent Item. No need for parsing it to HTML like for recipient mail.
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.MessageIsRawHtmlIdentifier, "true"));

            // Main Message
            tempHashSetSendItem.Add(new TemplateReplacement(SentMailPlaceHolder.MessageBody, CLIENT_MESSAGE_REPLACEMENT));

            tempHashSetSendItem.Add(new TemplateReplacement(NotificationMailPlaceHolder.OmitCharsetInMetaTag, "true"));

            // Add general sent mail to result list
            templateArgs.Add(new HashSet<string>() { "sentitembody" }, tempHashSetSendItem);

            // Use standard template from server
            return ReplaceClientReplacements(ControllerServerIOStatic.GetMailTemplateFromServer(
                ControllerServerIOStatic.GenerateClient(accSetObj),
                "sender",
                bodyFormat == (int)rdoBodyFormat.olFormatPlain ? EmailFormat.PlainText : EmailFormat.HTML,
                PersistentDataModelUserSettings.Instance.UILanguage,
                templateArgs), body, bodyFormat, transSetObj, isSentItemTemplate: true);
        }

        /// <summary>
        /// Fills the client-only placeholders in every rendered template and returns a new
        /// dictionary with the same keys; the input dictionary is not modified.
        /// </summary>
        private static IDictionary<ICollection<string>, string> ReplaceClientReplacements(IDictionary<ICollection<string>, string> result, string body, int bodyFormat, TransferSettingsObj transSetObj, bool isSentItemTemplate = false)
        {
            _logger.Debug("Replacing client related replacements...");

            // Head and body are extracted once and reused for every template in the loop.
            var head = EmailDataHelper.ExtractHeadContent(body, bodyFormat);
            var msg = EmailDataHelper.ExtractBodyContent(body, bodyFormat);

            // show placeholder if feature hide encrypted content in sent item is enabled
            var hideConfidentialContent = PersistentDataModelUserSettings.Instance.HideConfidentialContentInSentMail;
            // Only the sent item of an encrypted message gets the hide text, and only when the
            // user setting is on.
            if (hideConfidentialContent && isSentItemTemplate && transSetObj.EncryptMessage)
            {
                var currentCulture = LanguageContext.Instance.Culture.ToString();
                try
                {
                    // A culture without an entry makes the indexer throw; the catch falls back to
                    // en-GB.
                    msg = ConstantsModel.TRANSLATION_SENT_ITEM_HIDE_ENCRYPTED_MESSAGE[currentCulture];
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Could not find text resource in TRANSLATION_SENT_ITEM_HIDE_ENCRYPTED_MESSAGE for culture " + currentCulture + ". Use english fallback.");
                    msg = ConstantsModel.TRANSLATION_SENT_ITEM_HIDE_ENCRYPTED_MESSAGE["en-GB"];
                }
            }

            // Replace head
            var resultReplaceClientReplacements = new Dictionary<ICollection<string>, string>();
            foreach (var item in result)
            {
                // Replace changes every occurrence; a template without the marker stays as it is.
                var tempItem = item.Value.Replace(CLIENT_HEAD_REPLACEMENT, head);

                // Replace $message
                tempItem = tempItem.Replace(CLIENT_MESSAGE_REPLACEMENT, msg);

                // Replace $classification
                if (transSetObj.IsClassificationEnabled())
                {
                    // Only the plain and HTML formats are handled; for any other bodyFormat,
                    // $classification is left in the text.
                    switch (bodyFormat)
                    {
                        case (int)rdoBodyFormat.olFormatPlain:
                            {
                                var tempClassString = transSetObj.TransferClassification.Label + ": " + transSetObj.TransferClassification.DescriptionText;

                                // Adds a leading newline when attachment names are listed.
                                if (transSetObj.ShowNameOfAttachments)
                                    tempClassString = "\n" + tempClassString;

                                tempItem = tempItem.Replace(CLIENT_CLASSIFICATION_REPLACEMENT, tempClassString);
                                break;
                            }
                        case (int)rdoBodyFormat.olFormatHTML:
                            // The snippet goes in first, so its {{...}} markers exist before
                            // ReplaceClassificationReplacements fills them.
                            tempItem = ReplaceClassificationReplacements(tempItem.Replace(CLIENT_CLASSIFICATION_REPLACEMENT, ControllerEmailClassificationStatic.GetClassificationHtmlSnippet()), transSetObj.TransferClassification);
                            break;
                    }
                }
                resultReplaceClientReplacements.Add(item.Key, tempItem);
            }

            return resultReplaceClientReplacements;
        }

        /// <summary>
        /// Each step reassigns templateTmp, so when one throws, the catch returns the text with the
        /// earlier replacements already made. For example, a null ClassificationHexColor throws at
        /// the Equals call, and the template comes back untouched.
        /// </summary>
        public static string ReplaceClassificationReplacements(string templateTmp, EmailClassificationSettingsObj selectedClassification)
        {
            _logger.Debug("Replacing classification related replacements...");

            try
            {
                // Replace some colors because white background will be too bright
                var textColor = selectedClassification.ClassificationHexColor.Equals("#fff100", StringComparison.OrdinalIgnoreCase) ? "#848484" : selectedClassification.ClassificationHexColor;

                // logic of replacements
                templateTmp = templateTmp.Replace(CLIENT_CLASSIFICATION_NAME_REPLACEMENT, selectedClassification.Label);
                templateTmp = templateTmp.Replace(CLIENT_CLASSIFICATION_DESCRIPTION_REPLACEMENT, selectedClassification.DescriptionText);
                // Each color marker takes its override when it is non-empty, and otherwise the
                // derived value.
                templateTmp = templateTmp.Replace(CLIENT_CLASSIFICATION_MAIN_COLOR_REPLACEMENT, string.IsNullOrEmpty(selectedClassification.ClassificationColorOverwrite) ? selectedClassification.ClassificationHexColor : selectedClassification.ClassificationColorOverwrite);
                templateTmp = templateTmp.Replace(CLIENT_CLASSIFICATION_TEXT_COLOR_REPLACEMENT, string.IsNullOrEmpty(selectedClassification.ClassificationColorTextOverwrite) ? textColor : selectedClassification.ClassificationColorTextOverwrite);
                // Without a background override, the main color is passed to
                // ChangeHexColorBrightness with 0.8f.
                templateTmp = templateTmp.Replace(CLIENT_CLASSIFICATION_SECONDARY_COLOR_REPLACEMENT, string.IsNullOrEmpty(selectedClassification.ClassificationColorBackgroundOverwrite) ? // Make from main color a lighter shade if user didn't enter a secondary color
                    ColorHelper.ChangeHexColorBrightness(selectedClassification.ClassificationHexColor, 0.8f) :
                    selectedClassification.ClassificationColorBackgroundOverwrite);

                return templateTmp;
            }
            catch (Exception e)
            {
                _logger.Warn(e, "The classification replacement could not be processed entirely.");
            }

            return templateTmp;
        }

        /// <summary>
        /// Picks one recipient's template from the result of PrepareEmailTemplateNotification and
        /// fills in the link and phone numbers. When no key contains the address, the result is an
        /// empty string.
        /// </summary>
        public static string GenerateRecipientTemplate(string recipientAddress, IDictionary<string, IDictionary<string, string>> urlMappings, IDictionary<ICollection<string>, string> template, int bodyFormat, TransferUploadInfoObj transInfObj)
        {
            _logger.Debug("Completing recipient template with mapping data...");

            var result = "";
            foreach (var item in template)
            {
                // Lowercased to match the lowercased key sets. urlMappings must therefore use
                // lowercase keys, unless its comparer ignores case.
                recipientAddress = recipientAddress.ToLower();

                // The first matching set wins when an address sits in several keys, as a QUICK and
                // SMS recipient can.
                if (item.Key.Contains(recipientAddress))
                {
                    result = item.Value;
                    break;
                }
            }

            if (urlMappings.ContainsKey(recipientAddress))
            {
                // Replace $linkref
                if (bodyFormat == (int)rdoBodyFormat.olFormatPlain)
                {
                    // Plain text wraps the URL in angle brackets.
                    result = result.Replace("$linkref", "<" + urlMappings[recipientAddress]["url"] + ">");
                }
                else
                {
                    // The $esc.html($linkref) form must go first; replacing $linkref first would
                    // leave "$esc.html(" and ")" around the link.
                    result = result.Replace("$esc.html($linkref)", HttpUtility.HtmlEncode(urlMappings[recipientAddress]["url"]));
                    result = result.Replace("$linkref", HttpUtility.HtmlEncode(urlMappings[recipientAddress]["url"]));
                }
            }

            // Replace SMS number only for sms recipients
            if (PersistentDataModelUserSettings.Instance.SmsGatewaySettings.ActivateSmsGatewayFeature)
            {
                // The address is matched ignoring case, and entries without an SMTP address are
                // skipped.
                var recipientResult = transInfObj.RecipientListAddressBookEntries.FirstOrDefault(x => x.SmtpAddress?.Equals(recipientAddress, StringComparison.OrdinalIgnoreCase) == true);
                if (recipientResult != null)
                {
                    var formattedSmsNumbers = new StringBuilder();
                    // Numbers are joined with " | ", so two numbers become "first | second" and
                    // none gives an empty string.
                    foreach (string phoneNumber in recipientResult.SelectedTelephoneNumbers)
                    {
                        if (formattedSmsNumbers.Length > 0)
                        {
                            formattedSmsNumbers.Append(" | ");
                        }

                        formattedSmsNumbers.Append(phoneNumber);
                    }

                    result = result.Replace(CLIENT_SMS_NUMBER_REPLACEMENT, formattedSmsNumbers.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Example: 12 entries with maxItems 10 keep the first 10 and add "2 more elements ...".
        /// PrependToListOfStrings is then called with "- " on the list. When maxItems is at least
        /// the count, the list is not trimmed.
        /// </summary>
        public static List<string> CreateTrimmedListFromFileList(List<string> zipList, int maxItems)
        {
            _logger.Trace($"Applying trimmed string to out of the zip list to display in template (max items {maxItems})...");

            if (zipList == null)
            {
                // CreateGeneralTemplateReplacementHashSet catches this and lists the archive
                // without its contents.
                throw new Exception("Could not retrieve contents of zip file.");
            }

            if (maxItems < zipList.Count)
            {
                var trimmedZipList = zipList.GetRange(0, maxItems);
                var residueCount = zipList.Count - trimmedZipList.Count;
                trimmedZipList.Add($"{residueCount} more elements ...");
                zipList = trimmedZipList;
            }

            return zipList.PrependToListOfStrings("- ");
        }

        /// <summary>
        /// Example: 10 names, maxItems 5 and ignoreLastItemWhenTrimming true give 5 names, then "4
        /// more elements ...", then the last name, for 7 items. With the flag false, the residue is
        /// 5 and there are 6 items.
        /// </summary>
        public static IEnumerable<string> TrimListTo(this IEnumerable<string> list, int maxItems, bool ignoreLastItemWhenTrimming, string language = "en-GB")
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list), "Could not retrieve content of list.");
            }

            // Zero or negative maxItems returns an empty sequence, even for a non-empty list.
            if (maxItems <= 0)
            {
                _logger.Trace($"List could not be trimmed to {maxItems} items. Incorrect parameter 'maxItems' in TrimListTo().");
                return Enumerable.Empty<string>();
            }

            if (list.Count() == 0)
            {
                return list;
            }

            // The reserved slot means that with the flag set, a list of exactly maxItems + 1 items
            // stays untrimmed.
            var reserveItemsCount = ignoreLastItemWhenTrimming ? 1 : 0;
            var lastElement = ignoreLastItemWhenTrimming ? list.Last() : null;

            // If number of items > maxItems append text e.g. "... and 3 more elements"
            if (maxItems + reserveItemsCount < list.Count())
            {
                _logger.Trace($"Trimming list to max. {maxItems} items ...");

                var residueCount = list.Count() - maxItems - reserveItemsCount;
                // Take and Append are lazy, and each list.Count() enumerates the source again;
                // callers materialize the result with ToList.
                list = list.Take(maxItems);

                // A missing or empty translation for the language falls back to the English text.
                if (!ConstantsModel.TRANSLATION_MORE_ITEMS_IN_NOTIFICATION_EMAIL.TryGetValue(language, out var translation) || string.IsNullOrEmpty(translation))
                {
                    // Default value of translation "more elements ..."
                    translation = "more elements ...";
                }
                list = list.Append($"{residueCount} {translation}");
                if(lastElement != null)
                {
                    list = list.Append(lastElement);
                }
            }

            return list;
        }

        /// <summary>
        /// The logger is static, so every later call in the process logs nothing.
        /// </summary>
        public static void SwitchToNullLogger()
        {
            _logger = LogManager.CreateNullLogger();
        }
    }
}
