/*
 * Static helpers for Outlook mail items used by the add-in. They read and write named user
 * properties, including a cancel id that is read once and then deleted. They append a block of
 * file links to a mail body from cached HTML templates, and work out which SMTP address a draft is
 * sent from. They turn image sources into embedded cid attachments, extract body and head HTML,
 * set categories, and gather, resolve and rewrite recipient lists. Most methods find the item
 * through GetMailItemById by entry ID, work on it inside try/finally and release the COM objects
 * they obtained with Marshal.ReleaseComObject. Many log and swallow errors, returning null or
 * empty values, while the recipient methods throw, and
 * GetAllRecipientAddressEntriesFromOutlookMail releases the mail item handed to it.
 */
using Microsoft.Office.Interop.Outlook;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.SettingsDialog;
using Brirotro.TelneVia.Custom.Password;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Redemption;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Web;
using System.Windows;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Window = System.Windows.Window;
using Exception = System.Exception;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Forms;
using System.Windows.Media;
using Brirotro.TelneVia.Custom.Helpers;

namespace Brirotro.TelneVia.Custom.Main {
    /// <summary>
    /// The only shared state is static: the logger, the regexes below and the two lazily loaded
    /// link templates. Methods that reach Outlook through AddinModule.CurrentInstance need the
    /// add-in instance and its Outlook application to be available.
    /// </summary>
    internal static class EmailDataHelper {

        //Logger
        private static Logger log = LogManager.GetCurrentClassLogger();

        // Compile regexes only once to increase performance.
        private static Regex bodyContentRegex = new Regex("<body[^>]*>(.*?)</body", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// The lazy (.*?) with Singleline captures everything between the first &lt;head ...&gt;
        /// tag and the first following "&lt;/head", across line breaks, and ExtractHeadContent
        /// returns that group; the body regex above has the same shape for ExtractBodyContent.
        /// </summary>
        private static Regex headContentRegex = new Regex("<head[^>]*>(.*?)</head", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Splits head content into the text before and the text after the first meta tag whose
        /// attributes mention content-type. ExtractHeadContent replaces the match with $1$2, which
        /// drops only that tag. Because ^ and $ anchor a single match over the whole string, a
        /// second content-type meta tag is kept.
        /// </summary>
        private static Regex headFilterRegex = new Regex(@"^(.*?)<meta[^>]*content-type[^>]*>(.*?)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Matches the opening anchor tag carrying name="_MailAutoSig" or name='_MailAutoSig'.
        /// ExtractBodyContent passes it to RemoveTags as the start-tag pattern, so the anchor tags
        /// go and the text they wrap stays.
        /// </summary>
        private static Regex autoSigAnchorRegex = new Regex("<a[^>]*?name=[\"']_MailAutoSig[\"'][^>]*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Matches an opening span whose style attribute is exactly mso-bookmark:_MailAutoSig
        /// between quotes. A style attribute holding further declarations next to that one does not
        /// match, and such a span stays in the body.
        /// </summary>
        private static Regex autoSigSpanRegex = new Regex("<span[^>]*style=[\"']mso-bookmark:_MailAutoSig[\"'][^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        // FLNK uri replacements
        public const string HTML_FOLDER_PATH_REPLACEMENT = "{{FOLDER_PATH}}";
        /// <summary>
        /// Each placeholder appears in the loaded HTML templates, and AddFileLinkToEmail swaps it
        /// for a concrete value: the folder link target, the joined bullet items, each file's path
        /// and name, and the localized intro, link and file texts.
        /// </summary>
        public const string HTML_FILE_LIST_REPLACEMENT = "{{LIST_ELEMENTS}}";
        public const string HTML_FILE_PATH_REPLACEMENT = "{{FILE_PATH}}";
        public const string HTML_FILE_NAME_REPLACEMENT = "{{FILE_NAME}}";
        public const string HTML_TEXT_INTRO_REPLACEMENT = "{{TEXT_INTRO}}";
        public const string HTML_TEXT_LINK_REPLACEMENT = "{{TEXT_LINK}}";
        public const string HTML_TEXT_FILE_REPLACEMENT = "{{TEXT_FILE}}";
        /// <summary>
        /// Both template fields are filled on the first AddFileLinkToEmail call and reused for the
        /// life of the process. The reload is triggered only when the folder template field is
        /// empty, and the bullet template is then read from file at the same time.
        /// </summary>
        private static string _htmlFolderPathElement = "";
        private static string _htmlFolderBulletPointElement = "";

        /// <summary>Save a copy of the mapping id into the temporary CS4O folder</summary>
        public static void SaveMappingIdIntoTmpFolder(string tempPath, string entryId) {
            // Writes two files into tempPath: a hidden empty marker named "#CS4O#" plus the hash
            // of the entry ID, and entryId.txt holding the raw entry ID as one UTF-8 line. Any
            // failure is logged and not rethrown, so the caller continues either way.
            log.Info("Saving mapping ID into temp folder...");
            try {
                var hashEntryId = EncryptionHelper.GetHashCode(entryId);
                // Path.GetDirectoryName of this marker path is tempPath itself, so the directory
                // check below creates tempPath when it is missing.
                var hashedEntryIdMapFilePath = tempPath + @"\#CS4O#" + hashEntryId;
                log.Trace("hashedEntryIdMapFilePath: " + hashedEntryIdMapFilePath);
                var entryIdMapFilePath = tempPath + @"\entryId.txt";
                log.Trace("entryIdMapFilePath: " + entryIdMapFilePath);
                string[] content = { entryId };
                if (!Directory.Exists(Path.GetDirectoryName(hashedEntryIdMapFilePath))) {
                    log.Debug("Directory '" + hashedEntryIdMapFilePath + "' does not exist and will be created.");
                    Directory.CreateDirectory(Path.GetDirectoryName(hashedEntryIdMapFilePath));
                }
                // Whether the marker exists decides if anything is written. A second call with the
                // same entry ID and folder changes nothing, while a different entry ID creates its
                // own marker and overwrites entryId.txt. The stream from File.Create is disposed
                // at once so the file is not held open when its attribute is set to hidden.
                if (!File.Exists(hashedEntryIdMapFilePath)) {
                    log.Debug("File '" + hashedEntryIdMapFilePath + "' does not exist and will be created.");
                    File.Create(hashedEntryIdMapFilePath).Dispose();
                    File.WriteAllLines(entryIdMapFilePath, content, Encoding.UTF8);
                    File.SetAttributes(hashedEntryIdMapFilePath, FileAttributes.Hidden);
                }
            } catch (Exception e) { log.Error(e, "Failed to save mapping id into tmp folder!"); }
        }

        /// <remarks>
        /// Outlook storing bool as int. -> True = -1.
        /// </remarks>
        public static void AddCS4OPROPS(MailItem olMailItem, string key, object value) {
            // Stores the value as text, or as a yes/no property when the runtime type is bool, and
            // saves the item right away so the property persists. Any exception in the try block
            // is logged with entry ID, key and value and then swallowed, so callers get no signal
            // of failure. The finally releases the property and its collection but leaves the mail
            // item with the caller.
            log.Info("Adding CS4O property to Outlook mail item...");
            log.Debug($"Key: {key} - Value: {value}");
            UserProperties olMailItemUserProperties = null;
            UserProperty olUserProperty = null;
            var olUserPropertyType = OlUserPropertyType.olText;
            try {
                Utils.Args.AsRequired(olMailItem, nameof(olMailItem));
                Utils.Args.AsRequired(key, nameof(key));
                Utils.Args.AsRequired(value, nameof(value));
                olMailItemUserProperties = olMailItem.UserProperties;
                if (olMailItemUserProperties == null) {
                    throw new MailboxException("Outlook mail user properties could not be derived.");
                }
                if (value is bool) {
                    olUserPropertyType = OlUserPropertyType.olYesNo;
                }
                // Add is called with AddToFolderFields false and display format 1. The property is
                // created and assigned in one pass, with no lookup of an existing key first.
                olUserProperty = olMailItemUserProperties.Add(key, olUserPropertyType, false, 1);
                olUserProperty.Value = value;
                olMailItem.Save();
            } catch (Exception exception) {
                log.Error(exception, "Failed to add a UserProperty to a MailItem.\nEntry ID: {0}\nkey: {1}\nvalue: {2}", olMailItem?.EntryID ?? "Unknown Entry ID", key ?? "Unknown key", value ?? "Unknown value");
            } finally {
                if (olUserProperty != null) {
                    Marshal.ReleaseComObject(olUserProperty);
                }
                if (olMailItemUserProperties != null) {
                    Marshal.ReleaseComObject(olMailItemUserProperties);
                }
            }
        }

        /// <summary>
        /// Adds an userproperty to an Outlook email mail item over RDO.
        /// </summary>
        /// <param name="rdoMail">The Outlook email item.</param>
        /// <param name="key">UserProperty key.</param>
        /// <param name="value">UserProperty value.</param>
        public static void AddCS4OPROPS(RDOMail rdoMail, string key, object value) {
            // Works like the Outlook-object-model overload above but through Redemption's RDOMail.
            // Type selection, the immediate Save, the log-and-swallow handling and the release of
            // property and collection are the same, and rdoMail stays with the caller.
            log.Info("Adding CS4O property to Redemption mail item...");
            log.Debug($"Key: {key} - Value: {value}");
            RDOUserProperties userProperties = null;
            RDOUserProperty userProperty = null;
            var olUserPropertyType = rdoUserPropertyType.olText;
            try {
                Utils.Args.AsRequired(rdoMail, nameof(rdoMail));
                Utils.Args.AsRequired(key, nameof(key));
                Utils.Args.AsRequired(value, nameof(value));
                userProperties = rdoMail.UserProperties;
                if (userProperties == null) {
                    throw new MailboxException("Outlook mail user properties could not be derived.");
                }
                if (value is bool) {
                    olUserPropertyType = rdoUserPropertyType.olYesNo;
                }
                userProperty = userProperties.Add(key, olUserPropertyType, false, 1);
                userProperty.Value = value;
                rdoMail.Save();
            } catch (Exception exception) {
                log.Error(exception, "Failed to add a UserProperty to a MailItem.\nEntry ID: {0}\nkey: {1}\nvalue: {2}", rdoMail?.EntryID ?? "Unknown Entry ID", key ?? "Unknown key", value ?? "Unknown value");
            } finally {
                if (userProperty != null) {
                    Marshal.ReleaseComObject(userProperty);
                }
                if (userProperties != null) {
                    Marshal.ReleaseComObject(userProperties);
                }
            }
        }

        /// <summary>Gets the value of a UserProperty of an Outlook mail item.</summary>
        /// <param name="olMailItem">A Outlook.MailItemm</param>
        /// <param name="key">The key of the UserProperty whose value is returned.</param>
        public static T GetCS4OPROPS<T>(MailItem olMailItem, string key) where T : class {
            // Returns null when no property with this key exists; otherwise it converts the stored
            // value to T with Convert.ChangeType. Nothing is caught here, so a null item, a
            // missing property collection or a failed conversion reaches the caller after the
            // finally has released what was obtained. Because T is constrained to class, a yes/no
            // property cannot be read back as bool through this method.
            log.Info("Accessing CS4O property of Outlook mail item...");
            log.Debug("Key: " + key);
            UserProperties mailUserProps = null;
            UserProperty mailUserProp = null;
            object result = null;
            try {
                if (olMailItem == null) {
                    throw new ArgumentNullException(nameof(olMailItem));
                }
                mailUserProps = olMailItem.UserProperties;
                if (mailUserProps == null) {
                    throw new MailboxException("Outlook mail user properties could not be derived.");
                }
                mailUserProp = mailUserProps.Find(key);
                if (mailUserProp == null) {
                    log.Debug("Could not find user property. (" + key + ")");
                    return null;
                }
                result = mailUserProp.Value;
                log.Trace($"Result: {result}");
                // Example: a text property holding "abc" read with T = string comes back as "abc".
                // A value that is not IConvertible to T throws here.
                return (T)Convert.ChangeType(result, typeof(T));
            } finally {
                if (mailUserProp != null) {
                    Marshal.ReleaseComObject(mailUserProp);
                }
                if (mailUserProps != null) {
                    Marshal.ReleaseComObject(mailUserProps);
                }
            }
        }

        /// <summary>
        /// Removes the CS4O property from an Outlook email item.
        /// </summary>
        /// <param name="mailID">The entry ID of the email item.</param>
        public static void RemoveCS4OPROPS(String mailID) {
            // Deletes only the property named "CS4OPROPS", whatever other keys the Add overloads
            // wrote. If GetMailItemById returns null, the first member access below throws and the
            // catch logs it. A missing collection or property just returns, and Save runs only
            // after a real delete.
            log.Info("Removing CS4O property...");
            MailItem mail = null;
            UserProperties mailUserProps = null;
            UserProperty mailUserProp = null;
            try {
                log.Trace("Trying to get mail item by id " + mailID + "...");
                mail = GetMailItemById(mailID);
                // This method obtained the mail item itself, so unlike the Add overloads its
                // finally also releases the item.
                mailUserProps = mail.UserProperties;
                if (mailUserProps == null) {
                    log.Warn("Can't access mail UserProperties. Operation will be aborted.");
                    return;
                }
                mailUserProp = mailUserProps.Find("CS4OPROPS");
                if (mailUserProp == null) {
                    log.Debug("Can't access mail mailUserProp. Operation will be aborted.");
                    return;
                }
                mailUserProp.Delete();
                mail.Save();
            } catch (Exception exception) {
                log.Error(exception, "Failed to remove cs4o props!");
            } finally {
                if (mailUserProp != null) {
                    Marshal.ReleaseComObject(mailUserProp);
                }
                if (mailUserProps != null) {
                    Marshal.ReleaseComObject(mailUserProps);
                }
                if (mail != null) {
                    Marshal.ReleaseComObject(mail);
                }
            }
        }

        /// <summary>Created an UserProperty within the Outlook-Object-Model for a Outlook.MailItem</summary>
        /// <param name="cancelId">The cancelId of the uploaded transfer that will be stored and recinded later in the process.</param>
        /// <param name="mailId">The enty id of the Outlook email item.</param>
        public static void AddCancelId(string cancelId, string mailId) {
            // Stores cancelId as the text property "CS4OCANCELID" on the item found by mailId and
            // saves it; GetCancelId is the reading side. A missing item or any COM failure is
            // logged, and nothing is stored.
            log.Info("Adding cancel id to identify the uploaded item...");
            log.Debug("CancelId: " + cancelId + " - MailId: " + mailId);
            MailItem mail = null;
            UserProperties mailUserProps = null;
            UserProperty mailUserProp = null;
            try {
                mail = GetMailItemById(mailId);
                mailUserProps = mail.UserProperties;
                mailUserProp = mailUserProps.Add("CS4OCANCELID", OlUserPropertyType.olText, false, 1);
                mailUserProp.Value = cancelId;
                mail.Save();
            } catch (Exception exception) {
                log.Error(exception, "Failed to add cs4o cancel id!");
            } finally {
                if (mailUserProp != null) {
                    Marshal.ReleaseComObject(mailUserProp);
                }
                if (mailUserProps != null) {
                    Marshal.ReleaseComObject(mailUserProps);
                }
                if (mail != null) {
                    Marshal.ReleaseComObject(mail);
                }
            }
        }

        /// <summary>Gets the cancel id from a specific Outlook email item.</summary>
        /// <param name="mailId">The entry id of the Outlook email item.</param>
        public static string GetCancelId(string mailId) {
            // Reads the "CS4OCANCELID" property once and then removes it, so a second call for the
            // same mail returns null. Null also comes back when the item or property is missing or
            // any step throws.
            log.Info("Trying to access cancel id to identify the uploaded item...");
            log.Debug("MailId: " + mailId);
            MailItem mail = null;
            UserProperty mailUserProp = null;
            try {
                mail = GetMailItemById(mailId);
                mailUserProp = mail.UserProperties.Find("CS4OCANCELID");
                string result = null;
                if (mailUserProp == null) {
                    log.Debug("mailUserProp could not be found. Operation will be aborted an returning null.");
                    return result;
                }
                // The value is copied to a string before Delete, so it survives the deletion. If
                // Delete or Save then throws, the catch returns null even though the value was
                // already read.
                result = mailUserProp.Value.ToString();
                log.Debug($"The cancel id was found ({result}) and will be deleted from the mail object.");
                mailUserProp.Delete();
                mail.Save();
                return result;
            } catch (Exception exception) {
                log.Error(exception, "Failed to get cs4o cancel id!");
                return null;
            } finally {
                if (mailUserProp != null) {
                    Marshal.ReleaseComObject(mailUserProp);
                }
                if (mail != null) {
                    Marshal.ReleaseComObject(mail);
                }
            }
        }

        /// <summary>
        /// Builds a link block from the cached templates and appends it to the mail body in HTML or
        /// plain-text form. Only the first path decides the folder link; the other paths add just
        /// their bullet items. An empty list throws at filePaths[0] and is only logged. The block
        /// is skipped when an identical block is already in the body, so repeated calls with the
        /// same files and settings do not duplicate it.
        /// </summary>
        public static void AddFileLinkToEmail(string mailItemId, List<string> filePaths, FileLinkInfoTextReplacementType replacementType) {
            log.Info("Adding file links to email...");
            MailItem mail = null;
            string folderPath = "";
            string fileListElements = "";
            string htmlReplacement = "";
            string mailBody = "";
            try {
                folderPath = Path.GetDirectoryName(filePaths[0]);
                string cryptshareUriPath = "path:";
                log.Debug("File path: " + folderPath);
                // Example: the folder C:\Temp\A B becomes C%3a%5cTemp%5cA+B after the scheme and
                // "path:" prefix, because HttpUtility.UrlEncode writes ':' and '\' as lowercase
                // hex escapes and a space as '+'.
                string cryptshareUriFolderPath = "cryptshare:" + cryptshareUriPath + HttpUtility.UrlEncode(folderPath);
                log.Debug("Folder path as Cryptshare URI: " + cryptshareUriFolderPath);
                // Only folders whose path contains the app's local temp path get the hidden marker
                // and entryId.txt that tie the folder to this mail's entry ID. The test is a
                // substring match, not a prefix check.
                if (folderPath.Contains(controllers.ApplicationPathController.GetAppDataLocalTempPath())) {
                    SaveMappingIdIntoTmpFolder(folderPath, mailItemId);
                }
                mail = GetMailItemById(mailItemId);
                mailBody = mail.HTMLBody;
                if (string.IsNullOrEmpty(_htmlFolderPathElement)) {
                    log.Trace("Because _htmlFolderPathElement is empty, the resource will be loaded from external.");
                    _htmlFolderPathElement = ControllerSystemIOStatic.LoadHtmlElementFromFile("FolderLinkElement.html");
                    _htmlFolderBulletPointElement = ControllerSystemIOStatic.LoadHtmlElementFromFile("FolderLinkBulletPointElement.html");
                }
                htmlReplacement = _htmlFolderPathElement;
                log.Debug("Filling the file list...");
                // Each file becomes one copy of the bullet template. With TrustDownloadedFiles
                // set, the path placeholder gets the encoded custom URI, otherwise the plain file
                // path. Two files give two copies joined with no separator.
                foreach (string filePath in filePaths) {
                    string cryptshareUriFilePath = "cryptshare:" + cryptshareUriPath + HttpUtility.UrlEncode(filePath);
                    log.Trace("File path as Cryptshare URI: " + cryptshareUriFilePath);
                    fileListElements += _htmlFolderBulletPointElement
                        .Replace(HTML_FILE_PATH_REPLACEMENT, PersistentDataModelUserSettings.Instance.TrustDownloadedFiles ? cryptshareUriFilePath : filePath)
                        .Replace(HTML_FILE_NAME_REPLACEMENT, Path.GetFileName(filePath));
                }
                log.Debug("Doing replacements...");
                htmlReplacement = htmlReplacement
                    .Replace(HTML_FOLDER_PATH_REPLACEMENT, PersistentDataModelUserSettings.Instance.TrustLocalDirectories ? cryptshareUriFolderPath : "file:///" + folderPath);
                htmlReplacement = htmlReplacement
                    .Replace(HTML_FILE_LIST_REPLACEMENT, fileListElements);
                // The intro text depends on the replacement type: RecipientMail uses the receive
                // wording, and every other value uses the send wording.
                if(replacementType == FileLinkInfoTextReplacementType.RecipientMail) {
                    htmlReplacement = htmlReplacement
                        .Replace(HTML_TEXT_INTRO_REPLACEMENT, Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("FileLinkReceiveIntroTextReplacement", "Text"));
                } else {
                    htmlReplacement = htmlReplacement
                        .Replace(HTML_TEXT_INTRO_REPLACEMENT, Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("FileLinkSendIntroTextReplacement", "Text"));
                }
                htmlReplacement = htmlReplacement
                    .Replace(HTML_TEXT_FILE_REPLACEMENT, Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("FileLinkFileTextReplacement", "Text"));
                // The link-text placeholder is filled per body format: HTML gets a localized
                // label, and plain text gets the link target in parentheses before conversion.
                // Bodies in any other format, such as rich text, receive nothing, but Save below
                // still runs.
                if (mail.BodyFormat == OlBodyFormat.olFormatHTML) {
                    log.Debug("Mail has HTML format. Replacements will be done in HTML.");
                    htmlReplacement = htmlReplacement
                        .Replace(HTML_TEXT_LINK_REPLACEMENT, Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("FileLinkLinkTextReplacement", "Text"));
                    // The duplicate check compares the fully filled block with the current HTML
                    // body. string.Replace inserts the block before every exact, case-sensitive
                    // "</body>" occurrence. A body without that exact text gets the block appended
                    // at its end.
                    if (!mail.HTMLBody.Contains(htmlReplacement)) {
                        if (mailBody.Contains("</body>")) {
                            mail.HTMLBody = mailBody.Replace("</body>", htmlReplacement + "</body>");
                        } else {
                            mail.HTMLBody = mailBody + htmlReplacement;
                        }
                    }
                } else if (mail.BodyFormat == OlBodyFormat.olFormatPlain) {
                    log.Debug("Mail has Plain Text format. Replacements will be done in Plain Text.");
                    htmlReplacement = htmlReplacement
                        .Replace(HTML_TEXT_LINK_REPLACEMENT, "(" + (PersistentDataModelUserSettings.Instance.TrustLocalDirectories ? cryptshareUriFolderPath : folderPath) + ")");
                    // HtmlParser turns the filled block into text, and the text is appended only
                    // when the body does not already contain it.
                    var plainBodyReplacement = HtmlParser.HtmlToPlainText(htmlReplacement);
                    if (!mail.Body.Contains(plainBodyReplacement)) {
                        mail.Body += plainBodyReplacement;
                    }
                }
                mail.Save();
            } catch (Exception exception) {
                log.Error(exception, "Failed to add file link to email!");
            } finally {
                if (mail != null) {
                    Marshal.ReleaseComObject(mail);
                }
            }
        }
        
        /// <summary>Gets the current user smtp address.</summary>
        public static string GetCurrentUserSmtpAddress(bool getResponsibleAccount = false) {
            // Reads the item from the active inspector, gets its sent-on-behalf address and passes
            // it, with the saved account settings and the standard account address, to
            // ExtractFromSmtpAddress. With no inspector open the call throws inside the try and
            // null is returned. For a non-mail item the result is the standard address when
            // UseDefaultEmailAccountOnly is set, and null otherwise.
            log.Info("Getting current user SMTP address...");
            Inspector inspector = null;
            MailItem mailItem = null;
            var currentUsedSmtpAddress = "";
            try {
                log.Trace("Trying to get the active Inspector...");
                inspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
                mailItem = inspector.CurrentItem as MailItem;
                string sentOnBehalfEmailAddress = GetSentOnBehalfEmailAddress(mailItem);
                currentUsedSmtpAddress = ExtractFromSmtpAddress(mailItem, PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts, RedemptionHelper.GetStandardAccountSMTPAddress(), sentOnBehalfEmailAddress, getResponsibleAccount, PersistentDataModelUserSettings.Instance.UseDefaultEmailAccountOnly);
                log.Debug("Current used SMTP address is " + currentUsedSmtpAddress + ".");
            } catch (Exception ex) {
                log.Error(ex, "Failed to get current user smtp address!");
                return null;
            } finally {
                if (mailItem != null) {
                    Marshal.ReleaseComObject(mailItem);
                }
                if (inspector != null) {
                    Marshal.ReleaseComObject(inspector);
                }
            }
            return currentUsedSmtpAddress;
        }

        /// <summary>This method returns the SMTP address of the next current user.</summary>
        /// <param name="olMailItem">The current Outlook email item instance.</param>
        /// <param name="availableOutlookAccounts">A collection of available email accounts.</param>
        /// <param name="standardAccountAddress">The SMTP e-mail address of the primary account</param>
        /// <param name="sentOnBehalfEmailAddress">The SMTP e-mail address of the delegate account</param>
        /// <param name="getResponsibleAccount">A flag, which indicates that only the non shared delegate account should be returned, in case of a delegtate.</param>
        /// <param name="useDefaultAccount">A flag, which indicates that the standard account is always returned.</param>
        /// <returns>If the Property is an SMTP address, or not present the standard SMTP e-mail address is returned.</returns>
        internal static string ExtractFromSmtpAddress(MailItem olMailItem, ObservableCollection<AccountListObj> availableOutlookAccounts, string standardAccountAddress, string sentOnBehalfEmailAddress, bool getResponsibleAccount, bool useDefaultAccount) {
            // Picks the From address in a fixed order. The default-account flag wins outright.
            // Otherwise one of two paths runs, chosen by the sent-on-behalf address below. When no
            // candidate passes IsValidSmtpAddress, the standard address is returned.
            log.Info("Trying to extract FROM field address to prapare email item...");
            if (useDefaultAccount) {
                return standardAccountAddress;
            }

            // Path 1 runs when there is no sent-on-behalf address, or when getResponsibleAccount
            // is set and that address is not in availableOutlookAccounts (current-culture,
            // case-insensitive). Example: a shared mailbox address missing from the account list,
            // with getResponsibleAccount true, is not returned directly; path 1 derives the
            // address from the item instead.
            if (string.IsNullOrEmpty(sentOnBehalfEmailAddress)
                || (getResponsibleAccount && !availableOutlookAccounts.Any(x => string.Equals(x.AccountEmail, sentOnBehalfEmailAddress, StringComparison.CurrentCultureIgnoreCase)))) {
                // With SentOnBehalfOfName set, it first looks for a delegate mailbox account whose
                // X500 address equals Sender.Address, then for one whose delegate name equals
                // SentOnBehalfOfName. It returns that account's email, or else the display name
                // unchanged, which need not be an SMTP address. Both lookups read the settings
                // singleton's list, not the availableOutlookAccounts argument.
                if (olMailItem.SentOnBehalfOfName != null) {
                    log.Debug($"Send account was identified by {nameof(olMailItem)}.{nameof(olMailItem.SentOnBehalfOfName)} was not null. " +
                        $"Try to mapp against {nameof(PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts)} with {olMailItem.SentOnBehalfOfName}.");
                    var senderAccount = PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.FirstOrDefault(acc => acc.IsDelegateMailbox && acc.DelegateX500Address.Equals(olMailItem.Sender.Address, StringComparison.OrdinalIgnoreCase));
                    if (senderAccount == null) {
                         senderAccount = PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.FirstOrDefault(acc => acc.IsDelegateMailbox && acc.DelegateName.Equals(olMailItem.SentOnBehalfOfName, StringComparison.OrdinalIgnoreCase));
                      }
                    log.Debug($"Mapping result {nameof(AccountListObj.AccountEmail)}: " + senderAccount?.AccountEmail);
                    return senderAccount?.AccountEmail ?? olMailItem.SentOnBehalfOfName;
                }
                if (olMailItem.SendUsingAccount == null) {
                    log.Debug($"{nameof(olMailItem.SendUsingAccount)} is null -> return {nameof(standardAccountAddress)}" +
                        $": {standardAccountAddress}");
                    return standardAccountAddress;
                }
                // Next it tries the sending account's SMTP address, then that account's
                // CurrentUser address, then the session's CurrentUser address. The first value
                // that passes IsValidSmtpAddress is returned.
                if (StringHelper.IsValidSmtpAddress(olMailItem.SendUsingAccount.SmtpAddress)) {
                    log.Debug($"{nameof(olMailItem)}.{nameof(olMailItem.SendUsingAccount)}.{nameof(olMailItem.SendUsingAccount.SmtpAddress)} is valid SMTP address " +
                        $"-> return SmtpAddress: " + olMailItem.SendUsingAccount.SmtpAddress);
                    return olMailItem.SendUsingAccount.SmtpAddress;
                }
                if (StringHelper.IsValidSmtpAddress(olMailItem.SendUsingAccount.CurrentUser.Address)) {
                    log.Debug($"{nameof(olMailItem)}.{nameof(olMailItem.SendUsingAccount)}.{nameof(olMailItem.SendUsingAccount.CurrentUser)}.{nameof(olMailItem.SendUsingAccount.CurrentUser.Address)} is valid SMTP address " +
                        $"-> return Address: " + olMailItem.SendUsingAccount.CurrentUser.Address);
                    return olMailItem.SendUsingAccount.CurrentUser.Address;
                }
                if (StringHelper.IsValidSmtpAddress(AddinModule.CurrentInstance?.OutlookApp?.Session?.CurrentUser?.Address)) {
                    log.Debug($"{nameof(AddinModule)}.{nameof(AddinModule.CurrentInstance)}?." +
                        $"{nameof(AddinModule.CurrentInstance.OutlookApp)}?." +
                        $"{nameof(AddinModule.CurrentInstance.OutlookApp.Session)}?." +
                        $"{nameof(AddinModule.CurrentInstance.OutlookApp.Session.CurrentUser)}?." +
                        $"{nameof(AddinModule.CurrentInstance.OutlookApp.Session.CurrentUser.Address)} " +
                        $"-> return Address: " + AddinModule.CurrentInstance?.OutlookApp?.Session?.CurrentUser?.Address);
                    return AddinModule.CurrentInstance?.OutlookApp?.Session?.CurrentUser?.Address;
                }
            } else {
                // Path 2 returns the sent-on-behalf address when it is valid SMTP, else
                // Sender.Address, else Sender.Name, each checked with IsValidSmtpAddress.
                if (StringHelper.IsValidSmtpAddress(sentOnBehalfEmailAddress)) {
                    log.Debug($"{nameof(sentOnBehalfEmailAddress)} is valid SMTP address" +
                        $" -> return {nameof(sentOnBehalfEmailAddress)}: " + sentOnBehalfEmailAddress);
                    return sentOnBehalfEmailAddress;
                }
                if (StringHelper.IsValidSmtpAddress(olMailItem.Sender.Address)) {
                    log.Debug($"{nameof(olMailItem)}.{nameof(olMailItem.Sender)}.{nameof(olMailItem.Sender.Address)} is valid SMTP address" +
                        $" -> return {nameof(olMailItem.Sender.Address)}: " + olMailItem.Sender.Address);
                    return olMailItem.Sender.Address;
                }
                if (StringHelper.IsValidSmtpAddress(olMailItem.Sender.Name)) {
                    log.Debug($"{nameof(olMailItem)}.{nameof(olMailItem.Sender)}.{nameof(olMailItem.Sender.Name)} is valid SMTP address" +
                        $" -> return {nameof(olMailItem.Sender.Name)}: " + olMailItem.Sender.Name);
                    return olMailItem.Sender.Name;
                }
            }
            // Reached when no candidate in either path qualified, including path 1 after all three
            // account checks fail.
            log.Warn($"No valid SMTP address could be found. The standard SMTP mail address ({standardAccountAddress}) will be used!");
            return standardAccountAddress;
        }

        /// <summary>Embedd linked attachments to an Outlook mail item</summary>
        public static void EmbeddLinkedAttachments(MailItem olMailItem) {
            // Rewrites each img src that contains "file" or "cid". The image is added as an
            // embedded attachment, given a fresh content id through the property accessor, and the
            // src is replaced with "cid:" plus that id. At the end HTMLBody is written back and
            // the item saved. Exceptions are logged at Trace level and swallowed; an exception
            // skips the body write and Save.
            log.Trace("Embedding linked attachment to Outlook mail item...");
            Attachments attachments = null;
            try {
                string htmlBody = olMailItem.HTMLBody;
                
                // Captures the quoted src value, requiring at least one character between "<img"
                // and "src". Matches come from the body read at the start, while replacements
                // build up in htmlBody.
                string pattern = @"<img.+?src=[\""'](.+?)[\""'].*?>";
                log.Trace("Patter is: " + pattern);
                MatchCollection matches = Regex.Matches(htmlBody, pattern);
                // The hashed entry ID names the temp subfolder into which cid images are saved
                // before they are re-added.
                string hashedEntryId = EncryptionHelper.GetHashCode(olMailItem.EntryID);
                int counter = 1;
                if (matches.Count > 0) {
                    foreach (Match match in matches) {
                        string entry = match.Groups[1].ToString();
                        // "file" is a case-sensitive substring test anywhere in the src and is
                        // checked before "cid", so a src containing both takes the file route.
                        if (entry.Contains("file")) {
                            log.Trace("The pattern match contains 'file'.");
                            // Example: counter 3 gives "convertedImage003.png@" plus two random
                            // 8-character strings joined by a dot. Counter 10 gives
                            // "convertedImage0010.png@…", because "00" is a fixed prefix, not
                            // padding. The counter advances only for converted images.
                            string pid = "convertedImage00" + counter.ToString() + ".png@" + Helpers.StringHelper.RandomString(8) + "." + Helpers.StringHelper.RandomString(8);
                            log.Trace("Created random string for attachment: " + pid);
                            string path = entry.Replace("file:///", "");
                            log.Trace("Reamove 'file://'");
                            log.Trace("UrlDecoding source file...");
                            path = HttpUtility.UrlDecode(path);
                            log.Trace("Result: " + path);
                            attachments = olMailItem.Attachments;
                            // The add-in's item event connection is removed around Attachments.Add
                            // and restored in the finally, so it is reattached even when Add
                            // throws.
                            AddinModuleEvents.Instance.OutlookItemEvents.RemoveConnection();
                            log.Trace("Adding attachment after unhook event listener...");
                            Microsoft.Office.Interop.Outlook.Attachment attachment;
                            try {
                                attachment = olMailItem.Attachments.Add(path, Microsoft.Office.Interop.Outlook.OlAttachmentType.olEmbeddeditem, 0);
                            } finally {
                                log.Trace("Hooking event listener again...");
                                AddinModuleEvents.Instance.OutlookItemEvents.ConnectTo(olMailItem, true);
                            }
                            log.Trace("Setting propery accessor...");
                            // Sets the attachment property that the rewritten src refers to after
                            // "cid:". HasOutlookMailNonEmbeddedAttachments reads the same property
                            // to decide which attachments count as embedded.
                            attachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", pid);
                            log.Trace("Replacing match with rndString...");
                            // string.Replace swaps every occurrence of this src text in the body,
                            // not only the matched tag.
                            htmlBody = htmlBody.Replace(entry, "cid:" + pid);
                            counter++;
                        } else if (entry.Contains("cid")) {
                            log.Trace("Match contains 'cid'.");
                            string pid = "convertedImage00" + counter.ToString() + ".jpg@" + Helpers.StringHelper.RandomString(8) + "." + Helpers.StringHelper.RandomString(8);
                            log.Trace("Created random string for attachment: " + pid);
                            string path = controllers.ApplicationPathController.GetAppDataLocalTempPath();
                            attachments = olMailItem.Attachments;
                            foreach (Microsoft.Office.Interop.Outlook.Attachment attachement in attachments) {
                                if (entry.Contains(attachement.FileName)) {
                                    log.Trace("Saving " + attachement.FileName + " to folder...");
                                    if (!Directory.Exists(path + "\\" + hashedEntryId) && olMailItem.Attachments.Count > 0) {
                                        Directory.CreateDirectory(path + "\\" + hashedEntryId);
                                    }
                                    path += hashedEntryId + "\\" + attachement.FileName;
                                    attachement.SaveAsFile(path);
                                    break;
                                }
                            }
                            AddinModuleEvents.Instance.OutlookItemEvents.RemoveConnection();
                            log.Trace("Adding attachment after unhook event listener...");
                            Microsoft.Office.Interop.Outlook.Attachment attachment;
                            try {
                                attachment = olMailItem.Attachments.Add(path, Microsoft.Office.Interop.Outlook.OlAttachmentType.olEmbeddeditem, 0);
                            } finally {
                                log.Trace("Hooking event listener again...");
                                AddinModuleEvents.Instance.OutlookItemEvents.ConnectTo(olMailItem, true);
                            }
                            log.Trace("Setting propery accessor...");
                            attachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", pid);
                            log.Trace("Replacing match with rndString...");
                            htmlBody = htmlBody.Replace(entry, "cid:" + pid);
                            counter++;
                        }
                    }
                } else {
                    log.Debug("No matches were found.");
                }
                olMailItem.HTMLBody = htmlBody;
                olMailItem.Save();
            } catch (Exception e) {
                log.Trace(e, "Failed to embedd linked attachment!");
            } finally {
                if (attachments != null) {
                    Marshal.ReleaseComObject(attachments);
                }
            }
        }

        /// <summary>Saves a attachment to a local shared file, if it is not already there</summary>
        /// <returns>full filepath</returns>
        public static string SaveAttachmentBevoreAdd(Microsoft.Office.Interop.Outlook.Attachment attachment, MailItem olMailItem) {
            // Delegates to RedemptionHelper.SaveSingleAttachmentToTemp and returns the path it
            // produces.
            return RedemptionHelper.SaveSingleAttachmentToTemp(attachment, olMailItem);
        }

        /// <summary>
        /// Removes all attachments to mail object and returns
        /// </summary>
        public static void RemoveAllAttachments(MailItem olMailItem, List<Tuple<string, string, int>> addedAttachments) {
            // Delegates to RedemptionHelper.RemoveAllAttachments with the same arguments.
            RedemptionHelper.RemoveAllAttachments(olMailItem, addedAttachments);
        }

        /// <summary>Gets all available accounts of the current user.</summary>
        /// <returns>ObservableCollection</returns>
        public static ObservableCollection<AccountListObj> GetAllAvailableUserAccount() {
            // With UseDefaultEmailAccountOnly set, only the primary account comes back. Otherwise
            // accounts are gathered from both the Outlook session and the Redemption session.
            log.Trace("Getting all available attachments...");
            if (!PersistentDataModelUserSettings.Instance.UseDefaultEmailAccountOnly) {
                return RedemptionHelper.GetListOfAllUserAccount(AddinModule.CurrentInstance.OutlookApp.Session, RedemptionHelper.GetRDOSession());
            } else {
                return RedemptionHelper.GetPrimaryUserAccount();
            }
        }

        /// <summary>Gets a single MailItem by the id.</summary>
        public static MailItem GetMailItemById(String entryId) {
            // Returns null without a lookup while Exchange is in cached disconnected or cached
            // offline mode. It also returns null when the ID resolves to an item that is not a
            // MailItem, and on any COMException. Other exception types reach the caller. The
            // returned item is a live COM reference that callers in this class release; only the
            // namespace is released here.
            log.Debug("Getting MailItem by id...");
            NameSpace olName = null;
            MailItem olMail = null;
            try {
                if (AddinModule.CurrentInstance.OutlookApp.Session.ExchangeConnectionMode != OlExchangeConnectionMode.olCachedDisconnected && AddinModule.CurrentInstance.OutlookApp.Session.ExchangeConnectionMode != OlExchangeConnectionMode.olCachedOffline) {
                    log.Trace("Starting to get Outlook.MailItem by id {0}...", entryId);
                    olName = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI");
                    if (olName.GetItemFromID(entryId) is MailItem olItem) {
                        olMail = olItem;
                    }
                    if (olMail != null) {
                        log.Trace("Outlook.MailItem found!");
                        return olMail;
                    } else {
                        log.Trace("Outlook.MailItem NOT found!");
                        return null;
                    }
                } else {
                    log.Warn("Failed to get Outlook.MailItem by id! Exchange seems to be unavailable.");
                    return null;
                }
            } catch (System.Runtime.InteropServices.COMException ex) {
                log.Warn(ex, "Failed to get mail item by id!");
                // Both branches return null; the error-code check only adds a trace entry.
                if (ex.ErrorCode == -2147221241) {
                    log.Trace("Outlook.MailItem NOT found!");
                    return null;
                } else {
                    return null;
                }
            } finally {
                if (olName != null) {
                    Marshal.ReleaseComObject(olName);
                }
            }
        }

        /// <summary>Opens a single email by entryid</summary>
        public static void ShowEmailByEntryID(string mailEntryID) {
            // Display(false) opens the item without blocking. A missing item shows a localized
            // message box instead. Only COMException is caught, and the item is released after
            // display.
            log.Info("Showing email to user which will be found by entry id (" + mailEntryID + ")...");
            MailItem mailItem = null;
            try {
                mailItem = GetMailItemById(mailEntryID);
                if (mailItem != null) {
                    mailItem.Display(false);
                } else {
                    System.Windows.MessageBox.Show(Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("ElementNotFoundMsgBox", "Text"), Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"));
                }
            } catch (COMException exception) {
                log.Error(exception, "Failed to show email by entry id!");
            } finally {
                if (mailItem != null) {
                    Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>
        /// For HTML, returns the inner body markup with auto-signature anchor and span wrappers
        /// removed and their content kept; HTML without a matching body gives "". Plain text comes
        /// back unchanged, and rich text throws NotSupportedException. Any other format value gives
        /// "". The int is compared against Redemption's rdoBodyFormat values.
        /// </summary>
        public static string ExtractBodyContent(string body, int bodyFormat) {
            log.Info("Extracting body content out of email...");
            string result = "";
            if (bodyFormat == (int)rdoBodyFormat.olFormatHTML) {
                log.Debug("Extracting HTML body...");
                Match bodyContentMatch = bodyContentRegex.Match(body);
                if (bodyContentMatch.Success) {
                    result = bodyContentMatch.Groups[1].Value;
                    result = RemoveTags(result, "a", autoSigAnchorRegex);
                    result = RemoveTags(result, "span", autoSigSpanRegex);
                }
            } else if (bodyFormat == (int)rdoBodyFormat.olFormatPlain) {
                log.Debug("Extracting plain body...");
                result = body;
            } else if (bodyFormat == (int)rdoBodyFormat.olFormatRichText) {
                throw new NotSupportedException("RTF body format is not supported.");
            }
            return result;
        }

        /// <summary>
        /// Removes every start tag matched by startTagRegex together with its balanced closing tag
        /// of the given name, leaving the enclosed content in place. Example: for &lt;span
        /// style='mso-bookmark:_MailAutoSig'&gt;A&lt;span&gt;B&lt;/span&gt;C&lt;/span&gt;, the
        /// closing tags follow B and C, and one span opens before the first of them, so the second
        /// closing tag is the pair. The result is A&lt;span&gt;B&lt;/span&gt;C.
        /// </summary>
        internal static string RemoveTags(string input, string tag, Regex startTagRegex) {
            log.Info("Removing tags from input (" + tag + ")...");
            Regex openingTagRegex = new Regex("<" + tag + ".*?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Regex closingTagRegex = new Regex(@"<\/\s*" + tag + @"\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Each pass takes the last start tag, removes it and re-matches, so the loop ends once
            // startTagRegex no longer finds anything.
            for (MatchCollection startTagMatches = startTagRegex.Matches(input); startTagMatches.Count > 0; startTagMatches = startTagRegex.Matches(input)) {
                Match startMatchElement = startTagMatches[startTagMatches.Count - 1];
                // Closing tags and further opening tags of the same name are searched only from
                // the end of this start tag onward.
                int searchForClosingTagStartIndex = startMatchElement.Index + startMatchElement.Value.Length;
                MatchCollection closingTagMatches = closingTagRegex.Matches(input, searchForClosingTagStartIndex);
                MatchCollection tmpOpeningTagMatches = openingTagRegex.Matches(input, searchForClosingTagStartIndex);
                int closingTagMatchIdx = 0;
                Match matchingEndingTag = closingTagMatches[closingTagMatchIdx];
                foreach (Match nextOpeningTagMatch in tmpOpeningTagMatches) {
                    // A tag opened before the closing tag found so far is nested: that closing tag is its own, the next one may be ours.
                    if (nextOpeningTagMatch.Index > matchingEndingTag.Index) {
                        break;
                    }
                    ++closingTagMatchIdx;
                    // If opening tags outnumber the closing tags found, the candidate becomes
                    // null, and only the start tag is removed.
                    matchingEndingTag = closingTagMatchIdx < closingTagMatches.Count ? closingTagMatches[closingTagMatchIdx] : null;
                    if (matchingEndingTag == null) {
                        break;
                    }
                }
                if (matchingEndingTag != null) {
                    // The closing tag lies later in the string, so removing it first keeps
                    // startMatchElement.Index valid for the start-tag removal that follows.
                    input = input.Substring(0, matchingEndingTag.Index) + input.Substring(matchingEndingTag.Index + matchingEndingTag.Length);
                }
                input = input.Substring(0, startMatchElement.Index) + input.Substring(startMatchElement.Index + startMatchElement.Length);
            }
            return input;
        }

        /// <summary>
        /// Returns null for non-HTML formats or when there is no head element; otherwise it returns
        /// the inner head markup without its first content-type meta tag. Example:
        /// &lt;title&gt;T&lt;/title&gt;&lt;meta http-equiv=Content-Type
        /// content="text/html"&gt;&lt;style&gt;s&lt;/style&gt; becomes
        /// &lt;title&gt;T&lt;/title&gt;&lt;style&gt;s&lt;/style&gt;.
        /// </summary>
        public static string ExtractHeadContent(string body, int bodyFormat) {
            log.Info("Extracting header content...");
            if (bodyFormat != (int)rdoBodyFormat.olFormatHTML) {
                log.Warn("Because the body format is not HTML, the operation will be aborted.");
                return null;
            }
            Match headContentMatch = headContentRegex.Match(body);
            if (!headContentMatch.Success) {
                log.Debug("Message does not contain any header information.");
                return null;
            }
            string result = headContentMatch.Groups[1].Value;
            if (result != null) {
                result = headFilterRegex.Replace(result, "$1$2");
            }
            return result;
        }

        /// <summary>Method which sets an Outlook category to the email and at the same time create the category with the color in the Outlook object model if needed.</summary>
        /// <remarks>
        /// For more infos about the Outlook category colors:
        /// https://msdn.microsoft.com/en-us/library/office/aa210052(v=office.11).aspx
        /// </remarks>
        /// <param name="name">The name of the category, what should be created.</param>
        /// <param name="color">The color of the category that have to be created.</param>
        public static void SetCategory(string name, int color, MailItem olMailItem) {
            // First makes sure the session's category list holds this name with the requested
            // color, which is cast to OlCategoryColor. Then it adds the name to the item's
            // comma-separated Categories. The item is not saved here. Errors are logged and
            // swallowed.
            log.Info("Setting category (" + name + ") on Outlook mail item...");
            try {
                if (AddinModule.CurrentInstance.OutlookApp.Session.Categories[name] == null) {
                    log.Debug("Adding category to Outlook categories...");
                    AddinModule.CurrentInstance.OutlookApp.Session.Categories.Add(name, color);
                } else if (AddinModule.CurrentInstance.OutlookApp.Session.Categories[name].Color != (OlCategoryColor)color) {
                    log.Debug("Changing color of category because name is already listed...");
                    AddinModule.CurrentInstance.OutlookApp.Session.Categories.Remove(name);
                    AddinModule.CurrentInstance.OutlookApp.Session.Categories.Add(name, color);
                }
                if (olMailItem.Categories == null) {
                    log.Debug("Adding category to email item...");
                    olMailItem.Categories = name;
                } else if (!olMailItem.Categories.Contains(name)) {
                    log.Debug("Adding category to the categories of the email item...");
                    // Example: an item with "Red" and name "Secure" ends up with "Red, Secure". An
                    // item whose Categories already contain the name is left unchanged.
                    olMailItem.Categories = olMailItem.Categories + ", " + name;
                }
            } catch (Exception exception) {
                log.Error(exception, "Failed to create categorie!");
            }
        }
        
        /// <summary>
        /// Reads the sent-representing address as a string. A missing property, a null item or any
        /// other failure is logged and gives "". The value is not validated here;
        /// ExtractFromSmtpAddress treats "" as absent and checks any other value.
        /// </summary>
        public static string GetSentOnBehalfEmailAddress (MailItem olMailItem) { 
            log.Info("Getting 'Send on Behalf' email address...");
            PropertyAccessor pa = null;
            var responsibleEmailAddress = "";
            try {
                const string PR_SENT_REPRESENTING_EMAIL_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x0065001F";
                pa = olMailItem.PropertyAccessor;
                responsibleEmailAddress = pa.GetProperty(PR_SENT_REPRESENTING_EMAIL_ADDRESS).ToString();
            } catch(Exception ex) {
                log.Error(ex, "Failed to get sender email address via prop!");
            }
            log.Debug("Result: " + responsibleEmailAddress);
            return responsibleEmailAddress;
        }

        /// <summary>
        /// Builds (recipient type, address) pairs. A non-empty address that is not valid SMTP first
        /// goes through ResolveAddressHelper; if it is still invalid, the Exchange user's primary
        /// SMTP address is used. An entry with an empty address contributes its display name as is.
        /// A null item throws ArgumentException.
        /// </summary>
        public static List<Tuple<int, string>> GetListOfRecipient(MailItem olMailItem) {
            log.Info("Determining list of recipients of Outlook mail item...");
            var listOfAddresses = new List<Tuple<int, string>>();
            if (olMailItem == null) {
                throw new ArgumentException("The Outlook mail object reference is null.");
            }
            // The helper releases olMailItem in its finally, so the caller's mail item reference
            // has been released once when this line returns.
            var olAddressEntries = GetAllRecipientAddressEntriesFromOutlookMail(olMailItem);
            foreach (var olAddressEntryTuple in olAddressEntries) {
                try {
                    if (olAddressEntryTuple != null) {
                        if (olAddressEntryTuple.Item2.Address.Length > 0) {
                            if (!StringHelper.IsValidSmtpAddress(olAddressEntryTuple.Item2.Address)) {
                                olAddressEntryTuple.Item2.Address = ResolveAddressHelper.GetSMTPAddressViaOutlookObjectModel(olAddressEntryTuple.Item2.Address);
                            }
                            if (StringHelper.IsValidSmtpAddress(olAddressEntryTuple.Item2.Address)) {
                                log.Trace(olAddressEntryTuple.Item2.Address + " is valid SMTP address and will be added to the result list.");
                                listOfAddresses.Add(new Tuple<int, string>(olAddressEntryTuple.Item1, olAddressEntryTuple.Item2.Address));
                                continue;
                            }
                            log.Trace(olAddressEntryTuple.Item2.Address + " is NOT valid SMTP. Trying to get SMTP address via Exchange user...");
                            try {
                                var exUser = olAddressEntryTuple.Item2.GetExchangeUser();
                                if (exUser != null) {
                                    listOfAddresses.Add(new Tuple<int, string>(olAddressEntryTuple.Item1, exUser.PrimarySmtpAddress));
                                    Marshal.ReleaseComObject(exUser);
                                } else {
                                    throw new Exception("The recipient address from " + olAddressEntryTuple.Item2.Name + " could not be resolved correct. The process has been aborted.");
                                }
                                continue;
                            } catch {
                                // The catch turns any failure, including the exception thrown just
                                // above for a missing Exchange user, into one exception naming the
                                // recipient. That exception aborts the whole list.
                                throw new Exception("The recipient address from " + olAddressEntryTuple.Item2.Name + " could not be resolved correct. The process has been aborted.");
                            }
                        }
                        listOfAddresses.Add(new Tuple<int, string>(olAddressEntryTuple.Item1, olAddressEntryTuple.Item2.Name));
                    }
                } finally {
                    // Each AddressEntry is released after its turn, even when that entry throws.
                    if (olAddressEntryTuple?.Item2 != null) {
                        Marshal.ReleaseComObject(olAddressEntryTuple.Item2);
                    }
                }
            }
            return listOfAddresses;
        }

        /// <summary>
        /// Deletes every current recipient, not only the listed ones. Then it adds each tuple's
        /// address, sets the type from Item1 and resolves it. Null item, null recipient list or a
        /// null added recipient throw ArgumentException, and every exception reaches the caller.
        /// </summary>
        public static void RemoveListOfRecipient(Microsoft.Office.Interop.Outlook.MailItem olMailItem, List<Tuple<int, string>> listOfRecipients) {
            log.Info("Removing listed recipients from Outlook mail item...");
            Microsoft.Office.Interop.Outlook.Recipients recipients = null;
            try {
                if (olMailItem == null) {
                    throw new ArgumentException("Outlook mail item is null.");
                }
                recipients = olMailItem.Recipients;
                if (recipients == null) {
                    throw new ArgumentException("Outlook mail item recipient list is null.");
                }
                // Recipients is 1-based, and deleting an entry shifts the later ones down, so
                // counting from Count to 1 visits each recipient exactly once.
                for (int i = recipients.Count; i > 0; i--) {
                    var recipient = recipients[i];
                    if (recipient != null) {
                        log.Trace("Deleting recipient " + recipient.Name + "...");
                        recipient.Delete();
                        Marshal.ReleaseComObject(recipient);
                    }
                }
                foreach (Tuple<int, string> listOfRecipient in listOfRecipients) {
                    log.Trace("Resolving left recipients...");
                    var recipient = olMailItem.Recipients.Add(listOfRecipient.Item2);
                    if (recipient == null) {
                        throw new ArgumentException("The recipient (" + listOfRecipient.Item2 + ") could not be added because recipient object is null.");
                    }
                    recipient.Type = listOfRecipient.Item1;
                    recipient.Resolve();
                    Marshal.ReleaseComObject(recipient);
                }
            } catch (Exception exception) {
                // Exceptions are rethrown after the finally has released the recipients
                // collection.
                throw exception;
            } finally {
                if (recipients != null) {
                    Marshal.ReleaseComObject(recipients);
                }
            }
        }

        /// <summary>
        /// Gets a list of strings from a Outlook.MailItem object
        /// </summary>
        /// <returns>A list of TO/CC/BCC recipients of an Outlook mail</returns>
        public static List<Tuple<int, Microsoft.Office.Interop.Outlook.AddressEntry>> GetAllRecipientAddressEntriesFromOutlookMail(MailItem olMailItem) {
            // ResolveAll runs first so each recipient's AddressEntry is available. Recipients with
            // Members, i.e. lists, are flattened into leaf entries, each tagged with the top-level
            // recipient's Type. The returned entries are live COM objects; GetListOfRecipient
            // releases them. Any failure is wrapped in a new exception with the original as inner,
            // and the finally always releases the mail item passed in.
            log.Info("Gathering all recipient addresses from Outlook mail item...");
            if(olMailItem == null) {
                throw new ArgumentException("Outlook mail item is null, address entry gathering skipped.");
            }
            var finalAddressEntryList = new List<Tuple<int, Microsoft.Office.Interop.Outlook.AddressEntry>>();
            try {
                Microsoft.Office.Interop.Outlook.Recipients olRecipients = olMailItem.Recipients;
                if(olRecipients == null) {
                    throw new ArgumentException("Recipients list is null, address entry gathering skipped.");
                }
                olRecipients.ResolveAll();
                foreach (Microsoft.Office.Interop.Outlook.Recipient olRecipient in olRecipients) {
                    Microsoft.Office.Interop.Outlook.AddressEntry olEntry = olRecipient.AddressEntry;
                    if (olEntry != null) {
                        if (olEntry.Members != null) {
                            finalAddressEntryList.AddRange(GetAddressEntriesRecursively(olRecipient.Type, olEntry.Members));
                        } else {
                            finalAddressEntryList.Add(new Tuple<int, Microsoft.Office.Interop.Outlook.AddressEntry>(olRecipient.Type, olEntry));
                        }
                        // A recipient is released here only when its AddressEntry was non-null.
                        Marshal.ReleaseComObject(olRecipient);
                    }
                }
                Marshal.ReleaseComObject(olRecipients);
            } catch(Exception e) {
                log.Warn(e);
                throw new Exception("Something went wrong while gathering recipient address entries.", e);
            } finally {
                Marshal.ReleaseComObject(olMailItem);
            }
            return finalAddressEntryList;
        }

        /// <summary>
        /// Walks members depth-first and gives every leaf the same type. Example: a To list with
        /// one person and a nested list of two people yields three tuples, all with the To type.
        /// Failures are logged and rethrown unchanged.
        /// </summary>
        private static List<Tuple<int, Microsoft.Office.Interop.Outlook.AddressEntry>> GetAddressEntriesRecursively(int type, Microsoft.Office.Interop.Outlook.AddressEntries olAddressEntries) {
            log.Info("Getting address entries recursively...");
            var addressEntryList = new List<Tuple<int, Microsoft.Office.Interop.Outlook.AddressEntry>>();
            try {
                foreach (Microsoft.Office.Interop.Outlook.AddressEntry olAddressEntry in olAddressEntries) {
                    if (olAddressEntry != null) {
                        if (olAddressEntry.Members != null) {
                            addressEntryList.AddRange(GetAddressEntriesRecursively(type, olAddressEntry.Members));
                        } else {
                            addressEntryList.Add(new Tuple<int, Microsoft.Office.Interop.Outlook.AddressEntry>(type, olAddressEntry));
                        }
                    }
                }
            } catch {
                log.Warn("A problem occured while getting andress entries!");
                throw;
            }
            return addressEntryList;
        }

        /// <summary>Gets recipient (reply-to) as MailAdress from a mail object.</summary>
        /// <param name="mail">The Outlook email object.</param>
        /// <returns>An instance of a MailAdress.</returns>
        /// <remarks>
        /// Works just in a received mail (drafts don't have that kind of header information yet).
        /// </remarks>
        internal static MailAddress GetRecipientFromMailItem(this Microsoft.Office.Interop.Outlook.MailItem mail) {
            // Tries the X-CS-Recipient header, then "to", then "cc", then the SMTP address of the
            // store that owns the parent folder. The MailAddress constructor throws on null, empty
            // or malformed text, which moves the search to the next source. Returns null when all
            // four fail, including when Parent is not a Folder.
            log.Info("Get recipients from Outlook mail items...");
            MailAddress retRecipient = null;
            try {
                retRecipient = new MailAddress(RedemptionHelper.SearchForHeaderTag("X-CS-Recipient", null, mail));
            } catch (Exception) {
                try {
                    retRecipient = new MailAddress(RedemptionHelper.SearchForHeaderTag("to", null, mail));
                } catch (Exception) {
                    try {
                        retRecipient = new MailAddress(RedemptionHelper.SearchForHeaderTag("cc", null, mail));
                    } catch (Exception) {
                        try {
                            retRecipient = new MailAddress(RedemptionHelper.GetSmtpAddressFromStoreId(((Folder)mail.Parent).StoreID));
                        } catch (Exception e) {
                            log.Error(e, "Failed to get recipient from mail item!");
                            return null;
                        }
                    }
                }
            }
            return retRecipient;
        }

        /// <summary>
        /// Returns a list of names, not a flag: the display names of attachments whose content-id
        /// property is empty, or whose "cid:" plus that id never appears in the HTML body
        /// (case-insensitive). No attachments give an empty list. On an exception, the names
        /// gathered so far are returned.
        /// </summary>
        internal static List<string> HasOutlookMailNonEmbeddedAttachments(MailItem olMailItem) {
            log.Debug("Checking if Outlook mail item has non embedded attachments and return result list...");
            Microsoft.Office.Interop.Outlook.Attachments olAttachments = null;
            Microsoft.Office.Interop.Outlook.Attachment olAttachment = null;
            List<string> finalList = null;
            try {
                finalList = new List<string>();
                olAttachments = olMailItem.Attachments;
                if (olAttachments.Count <= 0) {
                    return finalList;
                }
                // Attachments is 1-based, so the index runs from 1 to Count inclusive.
                for (int i = 1; i <= olAttachments.Count; i++) {
                    olAttachment = olAttachments[i];
                    if (olAttachment != null) {
                        string tmpPid = olAttachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E").ToString();
                        MatchCollection matchCol = null;
                        if (!string.IsNullOrEmpty(tmpPid)) {
                            Regex rx = new Regex("cid:" + tmpPid, RegexOptions.Multiline | RegexOptions.IgnoreCase);
                            matchCol = rx.Matches(olMailItem.HTMLBody);
                        }
                        if (string.IsNullOrEmpty(tmpPid) || matchCol?.Count == 0) { //attachment is not embedded
                            finalList.Add(olAttachment.DisplayName);
                        }
                        // Resetting to null after the release keeps the finally from releasing the
                        // same reference again when a later step throws.
                        Marshal.ReleaseComObject(olAttachment);
                        olAttachment = null;
                    }
                }
            } catch (Exception e) {
                log.Error(e, "Failed to check has outlook mail non embedded attachments attached!");
            } finally {
                if (olAttachment != null) {
                    Marshal.ReleaseComObject(olAttachment);
                }
                if (olAttachments != null) {
                    Marshal.ReleaseComObject(olAttachments);
                }
            }
            return finalList;
        }

        internal static string ExtractSenderSmtpAddress(MailItem olMailItem) {
            log.Debug("Extracting sender SMTP address out of Outlook email item...");
            // The sending account's SMTP address takes precedence over SenderEmailAddress. When
            // neither is set, "" is returned.
            Utils.Args.AsRequired(olMailItem, nameof(olMailItem));
            string result = "";
            if (olMailItem.SendUsingAccount?.SmtpAddress != null) {
                // SMTP address of the Outlook account being used for sending this item.
                result = olMailItem.SendUsingAccount.SmtpAddress;
            } else if(olMailItem.SenderEmailAddress != null) {
                // E-mail address of the sender (may be the SMTP address, X500 address).
                result = olMailItem.SenderEmailAddress;
            }
            log.Trace($"Result is: {result}");
            return result;
        }

        /// <summary>
        /// Extracts the sent on behalf SMTP address out from a Redemption email item.
        /// </summary>
        /// <param name="rdoMail">The Redemption email item</param>
        /// <returns>The SMTP or a null address</returns>
        internal static string ExtractSentOnBehalfSmtpAddress(RDOMail rdoMail) {
            // Returns "" when SentOnBehalfOf or its SMTP address is missing, so callers can use
            // string.IsNullOrEmpty for both cases.
            log.Debug($"Extracting 'On Behalf' SMTP address out of Redemption email item...");
            Utils.Args.AsRequired(rdoMail, nameof(rdoMail));
            var result = rdoMail?.SentOnBehalfOf?.SMTPAddress ?? "";
            log.Trace($"Result is: '{result}'");
            return result;
        }
    }
}
