/*
 * Assembles a support e-mail by collecting log, history and configuration files from the add-in's
 * folders, zipping them, and creating an Outlook draft through Redemption with the zip attached
 * and an HTML body describing the machine and mail setup. CreateSupportDataMail runs
 * GatherSupportFiles, BuildSupportPackageZip and PrepareSupportMail in that order. When the
 * classification feature is off, it then marks the mail in the active inspector as sensitive and
 * runs a forward check through a static mail-inspector controller that is created lazily. Before
 * zipping, the transfer-history XML is copied to a temporary file with its passwords masked, and
 * that copy is deleted once the zip is saved.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using Ionic.Zip;
using NLog;
using Brirotro.TelneVia.Controllers.AttachmentManager;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Models.EmailClassification;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.TrasnferManager;
using Redemption;
using SharedResources;
using Tomers.WPF.Localization;
using PathController = Brirotro.TelneVia.controllers.ApplicationPathController;

namespace Brirotro.TelneVia.Controllers.SettingsDialog
{
    internal class ControllerSupportData
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared across calls: created on the first support mail that finds it null, then reused.
        /// </summary>
        private static ControllerMailInspectorStatic _controllerMailInspector;

        public static void CreateSupportDataMail()
        {
            _logger.Info("Creating support data email...");

            Microsoft.Office.Interop.Outlook.Inspector inspector = null;
            Microsoft.Office.Interop.Outlook.MailItem olMailItem = null;
            // Any exception from gathering, zipping or building the mail lands in the catch below,
            // so no draft is produced past the failing step.
            try
            {
                // Build support zip package
                PrepareSupportMail(BuildSupportPackageZip(GatherSupportFiles()));

                // instantiate controller mail inspector for classification purposes
                if (_controllerMailInspector == null)
                {
                    _logger.Warn("_controllerMailInspector is null; creating new mail inspector...");
                    _controllerMailInspector =
                        new ControllerMailInspectorStatic(DynamicDataModelSettings.Instance);
                }

                // With classification on, PrepareSupportMail has already saved the draft and shown
                // a notice, so there is no inspector to work with. With it off, the draft was just
                // displayed, and the active inspector read here is expected to hold it.
                if (!PersistentDataModelEmailClassification.Instance.IsClassificationFeatureActive)
                {
                    inspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();

                    olMailItem = inspector.GetOutlookMailItem();
                    if (olMailItem == null)
                    {
                        _logger.Warn("olMailItem is null; returning...");
                        // Returning from inside the try still runs the finally block, which
                        // releases the inspector.
                        return;
                    }

                    _logger.Debug("Marking support email as 'sensitive'...");
                    olMailItem.MarkAsSensitiveInformation();

                    _controllerMailInspector.CheckAutomaticCryptshareActivationOnForward(olMailItem, true);


                }
            }
            catch (Exception ex)
            {
                ControllerExceptionsStatic.ProcessException(ex);
            }
            finally
            {
                // Releases the COM references on every exit path, including the early return and
                // exceptions, so Outlook objects are not held by the add-in.
                if (olMailItem != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(olMailItem);
                if (inspector != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(inspector);
            }
        }

        private static void PrepareSupportMail(string attachmentPath)
        {
            _logger.Info("Preparing support data email...");

            var rdoSession = RedemptionHelper.GetRDOSession();
            // Creates a new "IPM.Note" item inside the default Drafts folder of the Redemption
            // session.
            var rdoMail = (RDOMail)rdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderDrafts).Items.Add("IPM.Note");

            // pre-fill personal information
            var userFirstName = PersistentDataModelUserSettings.Instance.ActiveUserAccount.FirstName;
            // Names start from the active account. Each empty part is filled independently from
            // the first stored account, so a first name can come from one account and a last name
            // from the other.
            var userLastName = PersistentDataModelUserSettings.Instance.ActiveUserAccount.LastName;

            // override with user contact information of first if needed
            if (PersistentDataModelUserSettings.Instance.UserAccounts.Count > 0)
            {
                _logger.Debug("Using existing user account information to pre-fill personal information to the support email...");

                if (string.IsNullOrEmpty(userFirstName))
                    userFirstName = PersistentDataModelUserSettings.Instance.UserAccounts.First().FirstName;

                if (string.IsNullOrEmpty(userLastName))
                    userLastName = PersistentDataModelUserSettings.Instance.UserAccounts.First().LastName;
            }

            // The translated subject template receives the first name as {0} and the last name as
            // {1}.
            rdoMail.Subject = string.Format(LanguageDictionary.Current.Translate<string>("supportMailSubject", "Text"), userFirstName, userLastName);
            // Starts from an empty recipient list, so at most the configured support address is on
            // the mail.
            rdoMail.Recipients.Clear();

            // add default recipient for support email
            if (!string.IsNullOrEmpty(PersistentDataModelUserSettings.Instance.ContactSupportDefaultMail))
            {
                // A failure to add the default recipient is only logged; the mail is still built
                // and the user can address it by hand.
                try
                {
                    var rec = rdoMail.Recipients.Add(PersistentDataModelUserSettings.Instance.ContactSupportDefaultMail);
                    rec.Type = (int)rdoRecipientType.olTo;
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Something went wrong while trying to add the following default support recipient to the support mail: " + PersistentDataModelUserSettings.Instance.ContactSupportDefaultMail);
                }
            }

            // Takes the second and third comma-separated parts of the version string and joins
            // them with a dot, e.g. "a,b,c" gives "b.c".
            var assemblyVersion = LibHelper.GetAssemblyVersion(Assembly.GetExecutingAssembly()).Split(',');
            var versionInformation = assemblyVersion[1] + "." + assemblyVersion[2];
            var recipientMail = PersistentDataModelUserSettings.Instance.ActiveUserAccount.EMailAddress;

            // Shown in the body only when the active account is an Exchange account, asking the
            // user to state which Exchange setup applies.
            var exchangeOnline = "'Exchange Online' OR 'On-Premise'? PLEASE FILL IN AND/OR ASK YOUR EXCHANGE ADMINISTRATOR";
            var remoteAccessed = "Unknown";
            var recipientMailIsExchange = false;
            var cachedMode = false;

            // If any probe below throws, the defaults stay in place: not Exchange, not cached,
            // remote access "Unknown".
            try
            {
                // Cached mode can only be read when the default store is an Exchange mailbox
                // store; for other stores it stays false.
                var exStore = rdoSession.Stores.DefaultStore as RDOExchangeMailboxStore;
                if (exStore != null)
                {
                    cachedMode = exStore.IsCached;
                }

                foreach (RDOAccount account in rdoSession.Accounts)
                {
                    // The Redemption account whose name equals the active e-mail address, ignoring
                    // case, decides the Exchange flag; with no match it stays false.
                    if (account.Name.Equals(recipientMail, StringComparison.OrdinalIgnoreCase))
                    {
                        recipientMailIsExchange = account.IsExchange;
                        break;
                    }
                }

                // Uses the first three upper-cased letters of the Windows SessionName variable,
                // e.g. "Console" gives "CON" and so "PC", and "RDP-Tcp#0" gives "RDP". A missing
                // variable gives null and matches no case, leaving "Unknown".
                var envSessionName = Environment.GetEnvironmentVariable("SessionName")?.ToUpper().Substring(0, 3);
                switch (envSessionName)
                {
                    case "ICA":
                        remoteAccessed = "Citrix - TerminalServer";
                        break;
                    case "RDP":
                        remoteAccessed = "RDP - TerminalServer";
                        break;
                    case "CON":
                        remoteAccessed = "PC";
                        break;
                }

            }
            catch (Exception ex)
            {
                ControllerExceptionsStatic.ProcessException(ex);
            }

            // For Exchange accounts the body shows "Yes" followed by the fill-in request in red
            // between ">" and "<".
            var exchangeText = recipientMailIsExchange ? "Yes - <em style=\"color:red\">>" + exchangeOnline + "<</em>" : "No";
            var isStoreCached = cachedMode ? "Yes" : "No";



            // Body format HTML
            rdoMail.BodyFormat = (int)rdoBodyFormat.olFormatHTML;

            // Arguments 0 to 6 fill the numbered placeholders of the translated HTML body template
            // in this order.
            rdoMail.HTMLBody = string.Format(LanguageDictionary.Current.Translate<string>("supportMailBody", "Text"),
                Environment.MachineName, //0
                versionInformation, //1
                AddinModule.CurrentInstance.OutlookApp.Version, //2
                OSVersionInfo.VersionString, //3
                exchangeText, //4
                isStoreCached, //5
                remoteAccessed); //6


            // Add attachments to support email
            RedemptionHelper.AddEmailAttachments(rdoMail, new List<string> { attachmentPath });

            // With classification on, the draft is saved to Drafts and the user is told its
            // subject. Otherwise it is opened non-modally so the user can review and send it.
            if (PersistentDataModelEmailClassification.Instance.IsClassificationFeatureActive)
            {
                rdoMail.Save();
                MessageBox.Show(
                    string.Format(LanguageDictionary.Current.Translate<string>("SupportMailInDraftMsg", "Text"), rdoMail.Subject),
                    LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"), MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
            else
            {
                rdoMail.Display(false, Type.Missing);
            }
        }



        /// <summary>
        /// Gathers all logs and configuration files, so it can be included in a support email to Cryptshare
        /// </summary>
        /// <returns>List with all file paths that should be included in the support data prepared mail </returns>
        private static List<string> GatherSupportFiles()
        {
            _logger.Info("Collecting relevant directory information...");

            var pathsToFilesList = new List<string>();

            // get paths
            var appDataFolder = PathController.GetAppDataFolder();
            var preConfigFolder = PathController.GetApplicationLocation();
            var commonAppDataFolder = PathController.GetCommonAppDataFolderWithUserConfigPath();
            var addInExpressDocumentFolder = PathController.GetADXExpressDocumentPath();

            // append localappdata folder
            if (Directory.Exists(appDataFolder))
            {
                _logger.Debug("AppData path exists; adding Trace and Error logs to support package...");

                // Takes every top-level file whose name contains "Trace", "Error" or "Log"
                // (case-sensitive), plus the transfer-history XML matched by exact name without
                // case. For example, "ErrorLog.txt" is taken and "settings.xml" is not.
                foreach (string filePath in Directory.GetFiles(appDataFolder))
                {

                    string fileName = Path.GetFileName(filePath);
                    if (fileName.Contains("Trace") || fileName.Contains("Error") ||
                        fileName.Contains("Log"))
                    {
                        pathsToFilesList.Add(filePath);
                    }
                    else if (String.Equals(fileName, "CS4OutlookTransferHistory.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        pathsToFilesList.Add(filePath);
                    }
                }
            }

            // append user config file
            if (File.Exists(Path.Combine(appDataFolder, @"CS4OutlookDefaultUserConfig.xml")))
            {
                _logger.Debug("User config exists; adding to support package...");
                pathsToFilesList.Add(Path.Combine(appDataFolder, @"CS4OutlookDefaultUserConfig.xml"));
            }
            else if (File.Exists(Path.Combine(appDataFolder, @"CS4OutlookUserConfig.xml")))
            {
                _logger.Debug("Old User config exists; adding to support package...");
                pathsToFilesList.Add(Path.Combine(appDataFolder, @"CS4OutlookUserConfig.xml"));
            }

            // append common application data folder settings config file if exists
            if (File.Exists(commonAppDataFolder))
            {
                _logger.Debug("Common application data folder exists; adding to support package...");
                pathsToFilesList.Add(commonAppDataFolder);
            }

            // append preconfig if exists
            if (File.Exists(Path.Combine(preConfigFolder, @"CS4OutlookDefaultUserConfig.xml")))
            {
                _logger.Debug("Found pre-config; adding to support package...");
                pathsToFilesList.Add(Path.Combine(preConfigFolder, @"CS4OutlookDefaultUserConfig.xml"));
            }
            else if (File.Exists(Path.Combine(preConfigFolder, @"CS4OutlookUserConfig.xml")))
            {
                _logger.Debug("Found old pre-config; adding to support package...");
                pathsToFilesList.Add(Path.Combine(preConfigFolder, @"CS4OutlookUserConfig.xml"));
            }

            if (File.Exists(Path.Combine(preConfigFolder, @"CS4OutlookEmailClassifications.xml")))
            {
                _logger.Debug("Found classification config; adding to support package...");
                pathsToFilesList.Add(Path.Combine(preConfigFolder, @"CS4OutlookEmailClassifications.xml"));
            }

            // append ADX Debug files if exist
            if (Directory.Exists(addInExpressDocumentFolder))
            {
                _logger.Debug("Add-In Express document folder exists; adding to support package...");
                foreach (string file in Directory.GetFiles(addInExpressDocumentFolder))
                {
                    pathsToFilesList.Add(file);
                }
            }

            return pathsToFilesList;
        }

        /// <summary>
        /// Builds the support zip
        /// </summary>
        /// <param name="pathList">List of all filepaths which are to be included in the support zip</param>
        /// <returns> filepath of the final support zip package</returns>
        private static string BuildSupportPackageZip(List<string> pathList)
        {
            _logger.Info("Building support package ZIP...");

            string supportPackageFullPath;

            //create result directory
            string supportPackagePath = PathController.GetSupportZipDataPath();
            // Creates the output folder on first use so that zip.Save below has somewhere to
            // write.
            if (!Directory.Exists(supportPackagePath))
            {
                _logger.Debug($"Creating directory '{supportPackagePath}' to store the support zip in...");
                Directory.CreateDirectory(supportPackagePath);
            }

            //Add files using parameters for speed
            using (ZipFile zip = new ZipFile())
            {
                _logger.Debug("Preparing to create the support zip package...");

                var removedTransferHistoryPasswordFullPath = string.Empty;

                // Maximum compression, Zip64 only when sizes require it, parallel deflate turned
                // off by the -1 threshold, and a 0x80000 = 524288-byte buffer.
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                zip.ParallelDeflateThreshold = -1;
                zip.BufferSize = 0x80000; // 512k


                foreach (var file in pathList)
                {
                    // Because IndexOf must be greater than zero, the name has to appear after the
                    // first character, as it does in a full path.
                    if (file.IndexOf("CS4OutlookTransferHistory.xml", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        // without its passwords only
                        if (!ExtractPasswordsFromTransferHistory(file, out removedTransferHistoryPasswordFullPath))
                        {
                            continue;
                        }
                        var zipEntry = zip.AddFile(removedTransferHistoryPasswordFullPath);
                        if (zipEntry != null)
                        {
                            // The masked temp file is stored under the original file's path as its
                            // entry name, so the archive shows the original name.
                            zipEntry.FileName = file;
                        }
                    }
                    else
                    {
                        zip.AddFile(file);
                    }
                    _logger.Debug($"Added '{file}' to the support zip.");
                }

                // Simple concatenation with no separator, so the support path must end with one.
                // Day and month have no zero padding, giving support_zip_<day>_<month>_<year>.zip,
                // and a second run on the same day writes to the same name.
                supportPackageFullPath = supportPackagePath + @"support_zip" + "_" + DateTime.Today.Day + "_" + DateTime.Today.Month + "_" + DateTime.Today.Year + @".zip";

                zip.Save(supportPackageFullPath);

                // cleanup temporary file, i.e. transfer history w/o passwords
                if (removedTransferHistoryPasswordFullPath.Length > 0)
                {
                    DeleteTransferHistoryTempFile(removedTransferHistoryPasswordFullPath);
                }

                _logger.Info($"Saved the support zip to '{supportPackageFullPath}'.");
            }

            return supportPackageFullPath;
        }

        private static bool ExtractPasswordsFromTransferHistory(string fullFilename, out string tempFileName)
        {
            _logger.Info("Extracting password out of transfer history ...");

            tempFileName = string.Empty;

            try
            {
                DynamicDataModelTransferManagerList transferHistory = null;

                _logger.Info("Reading original transfer history ...");

                // The same serializer reads the history and writes the masked copy, so the copy
                // keeps the original XML shape.
                XmlSerializer serializer = new XmlSerializer(typeof(DynamicDataModelTransferManagerList));
                using (System.IO.FileStream fs = new FileStream(fullFilename, FileMode.Open, FileAccess.Read))
                {
                    transferHistory = serializer.Deserialize(fs) as DynamicDataModelTransferManagerList;
                }

                // remove passwords if exist
                if (transferHistory != null)
                {
                    foreach (var upload in transferHistory.ListOfUploads)
                    {
                        // Only non-empty passwords are replaced; null or empty ones are left as
                        // they are.
                        if (upload.TransferPassword?.Length > 0)
                        {
                            upload.TransferPassword = "***password removed***";
                        }
                    }

                    _logger.Info("Writing temporarily transfer history without passwords ...");

                    // The temp copy sits beside the original, e.g.
                    // "...\CS4OutlookTransferHistory.xml" becomes
                    // "...\CS4OutlookTransferHistory_pass_removed.xml".
                    tempFileName = fullFilename.Replace(".xml", "_pass_removed.xml");
                    using (System.IO.FileStream fs = new FileStream(tempFileName, FileMode.Create, FileAccess.Write))
                    {
                        serializer.Serialize(fs, transferHistory);
                    }

                    return true;
                }

            }
            catch
            {
            }

            // Reached when deserialization yields null or when any read, parse or write error is
            // swallowed above; the caller then skips the history.
            return false;
        }

        private static void DeleteTransferHistoryTempFile(string fullFilename)
        {
            // Errors are ignored, so a temp file that cannot be deleted does not stop the support
            // mail.
            try
            {
                File.Delete(fullFilename);
            }
            catch
            {
            }
        }
    }
}
