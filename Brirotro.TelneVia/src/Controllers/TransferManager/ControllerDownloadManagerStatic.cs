/*
 * Handles the download side of the transfer manager inside Outlook. It finds notification mails
 * whose headers carry a download URL and turns each one into a TransferDownloadInfoObj in the
 * shared ListOfDownloads. It then takes one transfer through password entry, a JSON file-info
 * request, import-option selection, a zip download, extraction and the final import into Outlook
 * or the file system. The calls chain in that order: InitDownloadPasswordInputCallback,
 * RequestFileInfosAsync, JsonRequestCallback, PreprocessDownload and ShowImportSettings, then
 * ImportSettingsCallback, Download, UnzipDownload and DownloadFinishedCallback. Running WebClients
 * are kept in ListOfDownloadWebClients, keyed by the notification mail's entry ID, which
 * StopDownload, the completion handlers and CheckForRunningDownloads all read or clear. Mail scans
 * run on BackgroundWorkers, and item controls are changed through each view's Dispatcher.
 */
using Cryptshare.API;
using Ionic.Zip;
using Microsoft.Office.Interop.Outlook;
using Microsoft.VisualBasic.FileIO;
using NLog;
using Newtonsoft.Json;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Custom.Password;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Custom.TransferManager.Download;
using Brirotro.TelneVia.EmailTemplates.TransferRevocation;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Utils;
using Brirotro.TelneVia.ViewModels;
using Brirotro.TelneVia.Views.TransferManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tomers.WPF.Localization;
using MessageBox = System.Windows.MessageBox;
using Action = System.Action;
using Exception = System.Exception;

namespace Brirotro.TelneVia.Controllers.TransferManager
{
    /// <summary>
    /// All members are static, so every field below is shared by every download item in the
    /// process.
    /// </summary>
    class ControllerDownloadManagerStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Serializes DownloadFinishedCallback, so two downloads finishing at the same moment
        /// cannot interleave their flag updates, history saves and web-client removals.
        /// </summary>
        private static readonly object s_downloadFinishCallbackLock = new object();
        /// <summary>
        /// Guards CheckIncomingMailForCryptshareDownload, which both mail scans below call for each
        /// found entry ID. The lock makes the duplicate check and the insert into ListOfDownloads
        /// one step.
        /// </summary>
        private static readonly object _checkIncomingMailForCryptshareDownloadLockObject = new object();
        /// <summary>
        /// The one mail-scan worker shared by RefreshDownloadManager and
        /// ListAvailableFolderForSearch. While it is busy, ListAvailableFolderForSearch acts as the
        /// stop action and cancels it instead of opening the folder list.
        /// </summary>
        private static BackgroundWorker _bgW;

        public static IUserSettingsService UserSettings { get; set; } = PersistentDataModelUserSettings.Instance;

        /// <summary>
        /// Cancels the WebClient registered for this notification mail and removes its entry.
        /// CancelAsync makes the client raise DownloadFileCompleted with Cancelled set, and that
        /// handler in Download resets progress, saves the history and deletes the partial zip. Its
        /// own Remove of the same key then finds nothing, which Dictionary.Remove allows without
        /// error.
        /// </summary>
        public static void StopDownload(string notificationMailId)
        {
            log.Debug("Stated to Stop download for notificationMailId:" + notificationMailId);

            try
            {
                // The indexer needs a registered entry for this mail. Item2 is the running client
                // and Item1 is the transfer it serves.
                var webClient = DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients[notificationMailId].Item2;

                if (webClient != null)
                {
                    webClient.CancelAsync();
                    var transferDownloadInfoObject = DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients[notificationMailId].Item1;

                    DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients.Remove(notificationMailId);

                    log.Trace("Finished stopping download for notificationMailId:" + notificationMailId);
                }
            }
            catch(WebException e)
            {
                log.Error(e, "Failed to stop download!");
            }
        }

        /// <summary>
        /// Shows the account picker that chooses where RefreshDownloadManager searches, with one
        /// FolderListItem checkbox per configured account email. If the shared scan worker is still
        /// running, the call does something else: it restores the Refresh button, hides Stop, asks
        /// the worker to cancel and returns without touching the list.
        /// </summary>
        public static void ListAvailableFolderForSearch(ViewDownloadManager viewDownManager)
        {
            if (_bgW != null && _bgW.IsBusy)
            {
                viewDownManager.StpRefresh.Visibility = Visibility.Visible;
                viewDownManager.StpStop.Visibility = Visibility.Collapsed;
                _bgW.CancelAsync();
                return;
            }

            log.Trace("Start to list available folders for search ...");

            // The list is cleared first so that opening the picker again does not stack duplicate
            // entries.
            viewDownManager.viewSelectFolder.spFolderList.Children.Clear();
            viewDownManager.viewSelectFolder.Visibility = Visibility.Visible;

            Folders sessionFolders = null;

            try
            {
                sessionFolders = AddinModule.CurrentInstance.OutlookApp.Session.Folders;

                log.Trace("Found folders:");
                // The entries come from the saved account list, not from the session folders; each
                // checkbox is labelled with the account email.
                foreach (var item in UserSettings.AvailableOutlookAccounts)
                {
                    log.Trace("{0}", item.AccountEmail);
                    var folderItem = new FolderListItem();
                    folderItem.cbFolderActive.Content = item.AccountEmail;
                    viewDownManager.viewSelectFolder.spFolderList.Children.Add(folderItem);
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to list available folder for search!");
            }
            finally
            {
                // The Folders COM reference is released explicitly in the finally block, whether
                // or not building the list threw.
                if (sessionFolders != null)
                {
                    Marshal.ReleaseComObject(sessionFolders);
                }
            }

            log.Trace("Finised to list available folders for search.");
        }

        /// <summary>
        /// Rescans the chosen folders for notification mails and rebuilds the download list. The
        /// scan runs on a fresh BackgroundWorker stored in _bgW, and DoWork replaces the captured
        /// entryIdResultList. On success, the completion handler passes every found entry ID to
        /// CheckIncomingMailForCryptshareDownload. In every case it then hides the spinner,
        /// validates the history, re-sorts the list newest first, hands it to the view model and
        /// saves the history.
        /// </summary>
        public static void RefreshDownloadManager(ViewDownloadManager viewDownManager, List<string> selectedFoldersList, StackPanel StpRefresh, StackPanel StpStop)
        {
            log.Trace("Start to refresh download manager...");

            var entryIdResultList = new List<string>();

            viewDownManager.viewSelectFolder.Visibility = Visibility.Collapsed;

            WPFSubpaneHostExplorerViewModel viewModel = null;
            if (viewDownManager.DataContext is WPFSubpaneHostExplorerViewModel)
            {
                viewModel = viewDownManager.DataContext as WPFSubpaneHostExplorerViewModel;

                // Dont use Async method here. Cancelling will be not possible
                viewModel.ShowCircularProgressBarOnDownloadView = Visibility.Visible;
            }

            // Switches the toolbar to its running state, with Refresh hidden and Stop visible; the
            // success branch of the completion handler switches it back.
            if (StpRefresh != null)
            {
                StpRefresh.Visibility = Visibility.Collapsed;
            }
            if (StpStop != null)
            {
                StpStop.Visibility = Visibility.Visible;
            }

            // A scan that is still running is asked to cancel before _bgW is replaced. Its
            // handlers stay attached to the old worker, so its completion handler still runs
            // later.
            if (_bgW != null && _bgW.IsBusy)
            {
                _bgW.CancelAsync();
            }

            _bgW = new BackgroundWorker();
            _bgW.WorkerSupportsCancellation = true;

            _bgW.DoWork += new DoWorkEventHandler((sender, e) => {

                // DateTime.MinValue as the cut-off takes every mail in the selected folders. The
                // DoWork args and the worker are passed on, which gives the scan access to the
                // worker's cancellation state.
                entryIdResultList = RedemptionHelper.GetAllEmailEntryIdsTillDateRecursively(DateTime.MinValue, selectedFoldersList, e, sender);
            });

            _bgW.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) => {

                log.Trace("Completed background-worker for RefreshDownloadManager!");

                // A cancelled or failed scan skips the per-mail checks but still falls through to
                // the list rebuild below.
                if (e.Cancelled)
                {
                    // The user canceled the operation.
                    log.Trace("Completed background-worker for RefreshDownloadManager!");
                }
                else if (e.Error != null)
                {

                    // There was an error during the operation.                        
                    log.Error(e.Error, "Failed to process background-worker for RefreshDownloadManger!");
                }
                else
                {

                    if (StpRefresh != null)
                    {
                        StpRefresh.Visibility = Visibility.Visible;
                    }
                    if (StpStop != null)
                    {
                        StpStop.Visibility = Visibility.Collapsed;
                    }

                    // Each ID is checked under that method's lock, and mails already in
                    // ListOfDownloads are skipped there, so rescanning the same folders adds no
                    // duplicates.
                    foreach (var entryId in entryIdResultList)
                    {
                        CheckIncomingMailForCryptshareDownload(entryId);
                    }
                }

                if (viewModel != null)
                {
                    viewModel.ShowCircularProgressBarOnDownloadView = Visibility.Collapsed;
                }

                /// ListOfDownloads is bounded onto the view, because of that it must initialized first on finish
                var storeOldList = new ObservableCollection<TransferDownloadInfoObj>();
                // ValidateTransferHistory works on this copy, and the sorted result then replaces
                // ListOfDownloads as a new collection instance.
                foreach (var oldTransferDownloadInfoObject in DynamicDataModelTransferManagerList.Instance.ListOfDownloads)
                {
                    storeOldList.Add(oldTransferDownloadInfoObject);
                }

                ControllerSystemIOStatic.ValidateTransferHistory(null, storeOldList);
                // OrderByDescending on ReceivedDate puts the newest mail first; items with equal
                // dates keep their earlier relative order because LINQ ordering is stable.
                DynamicDataModelTransferManagerList.Instance.ListOfDownloads = new ObservableCollection<TransferDownloadInfoObj>(storeOldList.OrderByDescending(x => x.ReceivedDate));

                viewModel?.SetNewDownloadResourceList(DynamicDataModelTransferManagerList.Instance.ListOfDownloads);
                viewModel?.HideCompletedDownloadsFromDownloadList(PersistentDataModelUserSettings.Instance.HideCompletedDownloads);
                
                // Both calls run after the list has been replaced, so they see the rebuilt
                // collection.
                ControllerTransferManagerStatic.CheckUndownloadedTransfers(null, null);               
                ControllerSystemIOStatic.SaveTransferHistory();
            });

            _bgW.RunWorkerAsync();

            log.Trace("Finished to refresh download manager.");
        }

        /// <summary>
        /// Catches up on notification mails that arrived while Outlook was closed, and does nothing
        /// until a shutdown date has been recorded. After waiting the configured delay, a
        /// BackgroundWorker walks every store except public folders and collects inbox entry IDs
        /// for the shutdown date. The completion handler then feeds each ID to
        /// CheckIncomingMailForCryptshareDownload. Only when at least one call returns true is the
        /// list re-sorted, validated and pushed to the active explorer's subpane.
        /// </summary>
        public static void CheckForNotificationEmailsWhileOutlookWasShutdown()
        {
            Redemption.RDOSession rdoSession = null;
            Redemption.RDOStores rdoStores = null;
            Redemption.RDOStore rdoStore = null;
            Redemption.RDOFolder rdoFolder = null;
            var entryIdResultList = new List<string>();
            var csItemsResultList = new List<string>();
            var itemsAdded = false;

            if (UserSettings.DateOfLastOutlookShutdown > DateTime.MinValue)
            {
                using (BackgroundWorker bgWorker = new BackgroundWorker())
                {
                    bgWorker.DoWork += new DoWorkEventHandler((sender, e) => {

                        // The TimeSpan is built from hours, minutes and seconds, so a setting of
                        // 30 blocks the worker thread for 30 seconds before the scan starts.
                        Thread.Sleep(new TimeSpan(0, 0, UserSettings.SearchDelayTimerSecondsNewNotifications));

                        log.Trace("Started to check for incoming notification emails while Outlook was shutdown ...");

                        rdoSession = RedemptionHelper.GetRDOSession();
                        if (rdoSession == null)
                            return;

                        rdoStores = rdoSession.Stores;

                        if (rdoStores != null)
                        {

                            // Redemption store collections are indexed from 1, so the loop runs
                            // from 1 up to and including Count.
                            for (int i = 1; i <= rdoStores.Count; i++)
                            {

                                rdoStore = rdoStores[i];
                                // Public-folder stores are skipped, and for every other store only
                                // the default Inbox is searched.
                                if (rdoStore != null && rdoStore.StoreKind != Redemption.TxStoreKind.skPublicFolders)
                                {
                                    rdoFolder = rdoStore.GetDefaultFolder(Redemption.rdoDefaultFolders.olFolderInbox);
                                    if (rdoFolder != null)
                                    {
                                        entryIdResultList.AddRange(RedemptionHelper.GetAllEntryIdsTillDateSync(rdoFolder, UserSettings.DateOfLastOutlookShutdown));
                                        // The folder and store are released inside the loop
                                        // because the same variables are reused for the next
                                        // store.
                                        Marshal.ReleaseComObject(rdoFolder);
                                    }
                                }

                                if (rdoStore != null)
                                    Marshal.ReleaseComObject(rdoStore);
                            }

                            Marshal.ReleaseComObject(rdoStores);
                        }

                        Marshal.ReleaseComObject(rdoSession);

                        // This pass only records in csItemsResultList which IDs carry a
                        // cs-downloadurl header; the completion handler below checks the full
                        // entryIdResultList.
                        foreach (var itemEntryId in entryIdResultList)
                        {
                            var item = EmailDataHelper.GetMailItemById(itemEntryId);
                            if (item != null)
                            {
                                log.Trace(" to refresh download manager...");

                                var downloadUrl = RedemptionHelper.SearchForHeaderTag("cs-downloadurl", null, item);
                                if (!string.IsNullOrEmpty(downloadUrl))
                                {
                                    csItemsResultList.Add(itemEntryId);
                                }

                                Marshal.ReleaseComObject(item);
                            }
                        }
                    });

                    bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) => {

                        // On error nothing is checked, and the download list is left as it was.
                        if (e.Error != null)
                        {

                            // There was an error during the operation.                        
                            log.Error(e.Error, "Failed to process the background-worker for checking for notification emails while outlook was shutdown!");
                            return;
                        }

                        log.Trace("Finished to check for incoming notification emails while Outlook was shutdown.");

                        // A revocation mail is handled inside the same call. Only a new or
                        // re-pointed download makes the call return true and trigger the re-sort
                        // below.
                        foreach (var item in entryIdResultList)
                        {
                            var containsCsEmail = CheckIncomingMailForCryptshareDownload(item);
                            if (containsCsEmail)
                                itemsAdded = true;
                        }

                        if (itemsAdded)
                        {
                            DynamicDataModelTransferManagerList.Instance.ListOfDownloads = 
                                new ObservableCollection<TransferDownloadInfoObj>(DynamicDataModelTransferManagerList.Instance.ListOfDownloads.OrderByDescending(x => x.ReceivedDate));
                            ControllerSystemIOStatic.ValidateTransferHistory(null, DynamicDataModelTransferManagerList.Instance.ListOfDownloads);

                            // The subpane of the active explorer is looked up so that its view
                            // model receives the new collection; if no such form is found, the
                            // null-conditional calls do nothing.
                            var host = AddinModule.CurrentInstance.adxOlFormsCollection_mailExplorer.GetForm(AddinModule.CurrentInstance.OutlookApp.ActiveExplorer()) as ExplorerSubpaneHost;
                            (host?.WPFSubpaneHostExplorer.DataContext as WPFSubpaneHostExplorerViewModel)?.SetNewDownloadResourceList(DynamicDataModelTransferManagerList.Instance.ListOfDownloads);
                        }

                    });

                    bgWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Shows the imported file in Outlook as attachment or  the download folder with a window explorer.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        /// <param name="type"></param>
        public static void ShowImportAndDownloadData(TransferDownloadInfoObj transDownInfObj, ContentShowType type)
        {
            log.Trace("Start to show import and download ...");
            log.Trace("Content show type: {0}", type.ToString());

            if (type == ContentShowType.Files)
            {
                // Files opens the download folder through the shell only while it still exists; a
                // folder that was already deleted is ignored silently.
                if (Directory.Exists(transDownInfObj.FolderPath))
                {
                    Process.Start(transDownInfObj.FolderPath);
                }
            }
            else if (type == ContentShowType.Import)
            {
                // Import shows the mail created by the EML import, using the entry ID that one of
                // the SetTransferDownloadInfoFlags methods stored.
                EmailDataHelper.ShowEmailByEntryID(transDownInfObj.ImportedMessageId);
            }

            log.Trace("Finished to show import and download.");
        }

        /// <summary>
        /// Takes the password typed for a transfer, stores it and starts the file-info request. The
        /// plain text box is read while it is shown, otherwise the PasswordBox is read. A password
        /// made only of whitespace shows the wrong-password hint without any request, and an empty
        /// password does nothing at all.
        /// </summary>
        public static void InitDownloadPasswordInputCallback(DownloadProgressItem downProgItem)
        {
            log.Trace("Start to init download password input callback ...");

            try
            {
                string password;

                var transferDownloadInfoObject = (downProgItem.DataContext as DownloadProgressItemViewModel)?.TransferDownloadInfoObj;
                if (transferDownloadInfoObject == null)
                {
                    // Thrown into the catch below so that ControllerExceptionsStatic reports it
                    // like any other failure.
                    throw new NullReferenceException("The TransferDownloadInfoObj is null and could not be obtained out of the view model.");
                }

                if (downProgItem.downloadPasswordInput.tbDownloadPassword.Visibility == Visibility.Visible)
                {
                    password = downProgItem.downloadPasswordInput.tbDownloadPassword.Text;
                }
                else
                {
                    password = downProgItem.downloadPasswordInput.pbDownloadPassword.Password;
                }

                // Empty or only whitespace password
                if (password.Length > 0 && password.Trim().Length == 0)
                {
                    var downloadProgressItemViewModel = downProgItem?.DataContext as DownloadProgressItemViewModel;
                    if (downloadProgressItemViewModel != null)
                    {
                        // GetLookUpKey(Unauthorized) gives the same text that a 401 response from
                        // the server leads to, so a blank password looks like a rejected one.
                        downloadProgressItemViewModel.InfoErrorHint = LanguageDictionary.Current.Translate<string>(GetLookUpKey(HttpStatusCode.Unauthorized), "Text");
                        downloadProgressItemViewModel.ShowErrorHint = Visibility.Visible;
                    }

                }
                else if (password.Length > 0)
                {
                    // Save password in transferDownloadInfoObject
                    transferDownloadInfoObject.QuickActivationPassword = password.ToCharArray().ConvertCharArrayToSecureString();
                    // The password is URL-encoded before it is appended, so "a b&c" becomes
                    // "a+b%26c" and cannot split the query. Every later request URL is built on
                    // this DownloadUrl.
                    transferDownloadInfoObject.DownloadUrl = transferDownloadInfoObject.RequestUrl + "&password=" + HttpUtility.UrlEncode(password);

                    downProgItem.downloadPasswordInput.pbDownloadPassword.Clear();

                    RequestFileInfosAsync(transferDownloadInfoObject, downProgItem);
                }
            }
            catch (Exception e)
            {
                ControllerExceptionsStatic.ProcessException(e);
            }

            log.Trace("Finished to init download password input callback.");
        }

        /// <summary>
        /// Gets called after a JSON request to the server requested file information.
        /// </summary>
        /// <param name="downProgItem">Current transfer</param>
        private static void JsonRequestCallback(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downProgItem, HttpWebResponse httpWebResponse = null)
        {
            // Reacts to the end of RequestFileInfosAsync. A non-null JsonFileInfo means the file
            // list was parsed: the password box is hidden, the import options are shown and
            // PreprocessDownload queues the files. Otherwise, if an HTTP response came back,
            // GetLookUpKey maps its status code to the hint shown on the item. Without a response
            // nothing is shown here, because RequestFileInfosAsync has already reported the error.
            log.Trace("Start to json request callback ...");

            try
            {
                // Hide loader
                downProgItem.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        downProgItem.cpBar.Visibility = System.Windows.Visibility.Collapsed;
                    })
                );

                // BeginInvoke queues each UI change on the item's dispatcher without waiting, so
                // PreprocessDownload can start before those visibility changes have run.
                if (transDownInfObj.JsonFileInfo != null) // Json Request ok!
                {

                    // Show import settings
                    downProgItem.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            downProgItem.downloadPasswordInput.Visibility = Visibility.Collapsed;
                        })
                    );

                    downProgItem.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            downProgItem.downloadImportSetting.Visibility = Visibility.Visible;
                        })
                    );
                    PreprocessDownload(transDownInfObj, downProgItem);
                }
                else // No response
                {
                    downProgItem.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            if (httpWebResponse != null)
                            {
                                var downloadProgressItemViewModel = downProgItem.DataContext as DownloadProgressItemViewModel;
                                if (downloadProgressItemViewModel != null)
                                {
                                    downloadProgressItemViewModel.InfoErrorHint = LanguageDictionary.Current.Translate<string>(GetLookUpKey(httpWebResponse.StatusCode), "Text");
                                    downloadProgressItemViewModel.ShowErrorHint = Visibility.Visible;
                                }
                            }
                        })
                    );
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to json request callback!");
            }

            log.Trace("Finished to json request callback.");
        }

        /// <summary>
        /// Preprocesses the files and settings based on their file count.
        /// </summary>
        private static void PreprocessDownload(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downProgItem)
        {
            // Turns the parsed JsonFileInfo into per-file work. Each entry [id, name] adds
            // DownloadUrl + "&get=" + id to DownloadUrls and the name to FileNames and
            // FileNamesForImport. For example, the entry ["abc", "doc.pdf"] queues "...&get=abc"
            // and "doc.pdf". It then shows the matching import panel and, when SkipImportOptions
            // is set, triggers the panel's skip action.
            try
            {
                log.Trace("Start to preprocess download ...");

                var targetFolderBase = transDownInfObj.Subject + "_" + DateTime.Now.ToLongTimeString() + "_" + DateTime.Now.ToShortDateString();
                log.Trace("Target folder: {0}", targetFolderBase);

                foreach (var c in System.IO.Path.GetInvalidFileNameChars())
                {
                    targetFolderBase = targetFolderBase.Replace(c, '-');
                }
                log.Trace("Removed invalid file name chars in target folder: {0}", targetFolderBase);

                // Both name lists are cleared first so that a repeated request for the same
                // transfer does not keep names from the previous one.
                transDownInfObj.FileNamesForImport.Clear();
                transDownInfObj.FileNames.Clear();

                // FileNamesForImport keeps the server's order; AddTrackingIDToZipEMLFile later
                // renames entries in place by their index in this list.
                foreach (var item in transDownInfObj.JsonFileInfo)
                {

                    transDownInfObj.DownloadUrls.Enqueue(transDownInfObj.DownloadUrl + "&get=" + item[0]);
                    transDownInfObj.FileNames.Enqueue(item[1]);

                    transDownInfObj.FileNamesForImport.Add(item[1]);
                }

                ShowImportSettings(transDownInfObj, downProgItem);

                if (UserSettings.DownloadSettings.SkipImportOptions)
                {
                    log.Trace("Start Thread for later SkipDownloadImport...");

                    // SkipDownloadImport runs from a separate thread that sleeps 10 ms and then
                    // blocks on Dispatcher.Invoke. It therefore executes as its own dispatcher
                    // operation, after ShowImportSettings has already made the panel visible
                    // through its blocking Invoke.
                    Thread delayDownloadImport = new Thread(() =>
                    {
                        Thread.Sleep(10);

                        downProgItem.Dispatcher.Invoke(() =>
                        {
                            log.Trace("Thread finished. SkipDownloadImport...");
                            downProgItem.downloadImportSetting.SkipDownloadImport();
                        });
                    });

                    delayDownloadImport.Start();
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to prerocess download!");
            }

            log.Trace("Finished to preprocess download.");
        }

        /// <summary>
        /// Shows import settings for current download.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        private static void ShowImportSettings(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downProgItem)
        {
            // Picks one of three import panels from the file list, all on the UI thread through a
            // blocking Invoke. spEml is used when the only file is one that IsConfidentialMessage
            // accepts, spEmlAndFiles when such a file comes with others, and spFiles otherwise. If
            // the helper accepts the .eml name, ["msg.eml"] gives spEml, ["msg.eml", "a.pdf"]
            // gives spEmlAndFiles and ["a.pdf"] gives spFiles. A null JsonFileInfo also ends in
            // the files branch, and the item is made visible in every case.
            log.Trace("Started to show import settings ...");
            bool containsEml = false;
            downProgItem.Dispatcher.Invoke(new Action(() =>
            {
                // Check if download contains EML file
                if (transDownInfObj.JsonFileInfo != null)
                {
                    foreach (List<string> item in transDownInfObj.JsonFileInfo)
                    {
                        if (ConfidentialMessageHelper.IsConfidentialMessage(item[1]))
                        {
                            containsEml = true;
                        }
                    }
                }

                // Only EML
                if (containsEml && transDownInfObj.JsonFileInfo.Count == 1)
                {
                    log.Trace("Show Eml only ...");
                    downProgItem.downloadImportSetting.spEml.Visibility = Visibility.Visible;

                }
                // Eml and files
                else if (containsEml && transDownInfObj.JsonFileInfo.Count > 1)
                {
                    log.Trace("Show Eml with files ...");
                    downProgItem.downloadImportSetting.spEmlAndFiles.Visibility = Visibility.Visible;
                }
                // No EML, only files
                else
                {
                    log.Trace("Show Files only ...");
                    downProgItem.downloadImportSetting.spFiles.Visibility = Visibility.Visible;
                }
                downProgItem.Visibility = Visibility.Visible;
            }));

            log.Trace("Finished to show import settings.");
        }

        /// <summary>
        /// Asks the user for a folder, starting at the preselected one if it exists after
        /// DissolveEnvironmentPath has processed it. Any dialog result other than Cancel returns
        /// the selected path. Cancel returns an empty string, which ImportSettingsCallback treats
        /// as aborting the import.
        /// </summary>
        private static string SelectFolder(string preselectedFolder = "")
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();

            preselectedFolder = ApplicationPathController.DissolveEnvironmentPath(preselectedFolder);
            if (Directory.Exists(preselectedFolder))
                folderDlg.SelectedPath = preselectedFolder;

            System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();

            if (result != System.Windows.Forms.DialogResult.Cancel)
                return folderDlg.SelectedPath;
            else
                return "";

        }

        /// <summary>
        /// Applies the choices made in the import panel and starts the download. It first asks
        /// about attachment size when data is to be added to a mail. It then decides between a user
        /// folder, kept after the download, and a per-mail temp folder, deleted afterwards. Finally
        /// it creates the folder, shows the quick-confirmation view if needed and calls Download.
        /// Any failure is reported as an invalid download path and hides the panel.
        /// </summary>
        public static void ImportSettingsCallback(DownloadProgressItem downProgItem)
        {
            log.Trace("Started to import settings callback ...");

            try
            {
                var vm = downProgItem.DataContext as DownloadProgressItemViewModel;
                if (vm == null)
                {
                    throw new NullReferenceException("The DownloadProgressItemViewModel is null and could not be obtained out of the DownloadProgressItem.");
                }

                var transferDownloadInfoObject = vm.TransferDownloadInfoObj;
                if (transferDownloadInfoObject == null)
                {
                    throw new NullReferenceException("The TransferDownloadInfoObj is null and could not be obtained out of the view model.");
                }

                // The size check runs only when the files-only or EML-and-files add-to-mail box is
                // both checked and visible. Its result later decides whether files are attached
                // (true) or only linked (false).
                if ((downProgItem.downloadImportSetting.cbAddDataToNotoficationMailspFiles.IsChecked.Value && downProgItem.downloadImportSetting.cbAddDataToNotoficationMailspFiles.IsVisible)
                    || (downProgItem.downloadImportSetting.cbAddDataToImportedEmlspEmlAndFiles.IsChecked.Value && downProgItem.downloadImportSetting.cbAddDataToImportedEmlspEmlAndFiles.IsVisible))
                {
                    transferDownloadInfoObject.AttachmentSizeExceedsPromtThreashold = CheckThresholdsAndPromptFeedback(transferDownloadInfoObject);
                }

                var cbEml = downProgItem.downloadImportSetting.cbSaveDataToFileSystemspEml;
                var cbFiles = downProgItem.downloadImportSetting.cbSaveDataToFileSystemspFiles;
                var cbEmlFiles = downProgItem.downloadImportSetting.cbSaveDataToFileSystemspEmlAndFiles;

                // Each choice counts only if its checkbox is also visible, so a checked box on a
                // hidden panel is ignored. IsChecked.Value needs the box to hold true or false,
                // not null.
                var chosenEml = cbEml.IsChecked.Value && cbEml.IsVisible;
                var chosenFiles = cbFiles.IsChecked.Value && cbFiles.IsVisible;
                var chosenEmlFiles = cbEmlFiles.IsChecked.Value && cbEmlFiles.IsVisible;

                var skipEmlSelection = UserSettings.DownloadSettings.EmlDownloadSettings.SkipFolderSelection;
                var skipFilesSelection = UserSettings.DownloadSettings.FileDownloadSettings.SkipFolderSelection;
                var skipEmlFilesSelection = UserSettings.DownloadSettings.EmlAndFileDownloadSettings.SkipFolderSelection;

                if (chosenEml || chosenFiles || chosenEmlFiles)
                {
                    transferDownloadInfoObject.DeleteAfterDwonload = false;

                    var downloadSettings = UserSettings.DownloadSettings;
                    var folderLocation = downloadSettings.FolderLocation;
                    // The dialog is skipped only when every chosen panel has SkipFolderSelection
                    // set and a folder location is already saved. For example, files only with
                    // skip set and a saved location opens no dialog, while the same case with an
                    // empty saved location opens it.
                    if (
                        (chosenEml && !skipEmlSelection) ||
                        (chosenFiles && !skipFilesSelection) ||
                        (chosenEmlFiles && !skipEmlFilesSelection) ||
                        string.IsNullOrEmpty(downloadSettings.FolderLocation)
                        )
                    {
                        folderLocation = SelectFolder(downloadSettings.FolderLocation);
                    }

                    // Empty FolderLocation -> Cancel
                    if (string.IsNullOrEmpty(folderLocation))
                    {
                        downProgItem.downloadImportSetting.Visibility = Visibility.Hidden;
                        return;
                    }

                    // The chosen folder is written back into the settings, so it becomes the
                    // preselection next time. FolderPath always ends with a backslash because
                    // later code appends file names to it directly.
                    downloadSettings.FolderLocation = folderLocation;
                    transferDownloadInfoObject.FolderPath = Path.GetFullPath(downloadSettings.FolderLocation) + @"\";
                }
                else
                {
                    transferDownloadInfoObject.DeleteAfterDwonload = true;
                    // The temp folder name comes from EncryptionHelper.GetHashCode of the
                    // notification mail's entry ID. DeleteAfterDwonload marks this folder for
                    // removal in DownloadFinishedCallback.
                    transferDownloadInfoObject.FolderPath = ApplicationPathController.GetAppDataLocalTempPath() + EncryptionHelper.GetHashCode(transferDownloadInfoObject.ReceivedMessageEntryID) + @"\";

                    log.Trace("CS4O-Temp folder path: {0}", transferDownloadInfoObject.FolderPath);
                }

                if (!Directory.Exists(transferDownloadInfoObject.FolderPath))
                {
                    log.Trace("Create CS4O-Temp folder on path: {0}", transferDownloadInfoObject.FolderPath);
                    Directory.CreateDirectory(transferDownloadInfoObject.FolderPath);
                }

                // The confirmation view appears only for a quick transfer that is unconfirmed,
                // matched and has no invitation outstanding; the download starts in either case.
                if (transferDownloadInfoObject.IsQuickTransfer && transferDownloadInfoObject.QuickState.QuickConnectionState == QuickConnectionState.Unconfirmed &&
                    !transferDownloadInfoObject.IsQuickInvitationOutstanding && transferDownloadInfoObject.QuickState.QuickConnectionMatching)
                {
                    vm.ShowQuickConfirmationView = Visibility.Visible;
                }

                Download(transferDownloadInfoObject, downProgItem);
            }
            catch (Exception e)
            {
                ControllerExceptionsStatic.ProcessException(e, LanguageDictionary.Current.Translate<string>("InvalidDownloadPath", "Text"));
                downProgItem.downloadImportSetting.Visibility = Visibility.Hidden;
            }

            log.Trace("Finished to import settings callback.");
        }

        /// <summary>
        /// Finishes a transfer after extraction: resets the state flags, applies the recipient
        /// account's settings and, on the UI thread, runs at most one of the three import cases.
        /// The case is chosen by which panel is visible and whether its import box is checked.
        /// Afterwards it removes the folder if it was a temp folder not linked from any mail, or
        /// else shows the download button. It then moves the notification mail to the bin if a case
        /// asked for it and saves the history.
        /// </summary>
        private static void DownloadFinishedCallback(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downloadProgressItem)
        {
            lock (s_downloadFinishCallbackLock)
            {
                try
                {
                    log.Trace("Started to download finished callback ...");

                    transDownInfObj.InProgress = false;
                    transDownInfObj.HasFilePathLinkInEmail = false;
                    // ShouldDeleteNotficationMail and HasFilePathLinkInEmail start as false, so
                    // only the case method that runs below can set them.
                    transDownInfObj.ShouldDeleteNotficationMail = false;
                    transDownInfObj.WasDeleteNotficationMail = false;
                    transDownInfObj.DataDownloaded = true;

                    log.Trace("Started to load user account settings ...");
                    var accountSettingItem = GetUserAccountSettings(transDownInfObj);
                    log.Trace("Finished to load user account settings.");

                    if (accountSettingItem != null)
                    {
                        ControllerSettingsStatic.ProcessSettings(accountSettingItem);
                    }

                    //Get all files in one list and take control over folderpath
                    var fileList = new List<string>();
                    // fileList holds the full path of every downloaded file for link text.
                    // pathList, filled by GetTransferEMLFileName, holds the same paths for
                    // attaching.
                    foreach (var name in transDownInfObj.FileNamesForImport)
                    {
                        fileList.Add(transDownInfObj.FolderPath + name);
                    }

                    var pathList = new List<string>();
                    string emlFileNameToBeImported = GetTransferEMLFileName(transDownInfObj, ref pathList);

                    // CASE: Everything was imported; So import the eml file (needed for EML-Only and EML-Files case)
                    downloadProgressItem.Dispatcher.Invoke(new Action(() =>
                    {
                        // If the visible panel is spEml or spEmlAndFiles but its import box is
                        // unchecked, none of the three cases runs, and only the folder and
                        // notification-mail handling below apply.
                        if (downloadProgressItem.downloadImportSetting.spEml.Visibility == Visibility.Visible &&
                        downloadProgressItem.downloadImportSetting.cbImportEmlAfterDownloadspEml.IsChecked.Value)
                        {
                            SetTransferDownloadInfoFlagsForEmlOnly(transDownInfObj, downloadProgressItem, emlFileNameToBeImported);
                        }
                        else if (downloadProgressItem.downloadImportSetting.spEmlAndFiles.Visibility == Visibility.Visible &&
                            downloadProgressItem.downloadImportSetting.cbImportEmlAfterDownloadspEmlAndFiles.IsChecked.Value)
                        {
                            SetTransferDownloadInfoFlagsForEmlAndFiles(transDownInfObj, downloadProgressItem, fileList, pathList, emlFileNameToBeImported);
                        }
                        else if (downloadProgressItem.downloadImportSetting.spFiles.Visibility == Visibility.Visible) // CASE: Files only
                        {
                            SetTransferDownloadInfoFlagsForFilesOnly(transDownInfObj, downloadProgressItem, fileList, pathList);
                        }

                        // Remove temp folder if option 'Delete after download' IS SELECTED
                        if (transDownInfObj.DeleteAfterDwonload && !transDownInfObj.HasFilePathLinkInEmail)
                        {
                            ControllerSystemIOStatic.DeleteFolderAsync(transDownInfObj.FolderPath);
                        }
                        else
                        {
                            transDownInfObj.ShowDownloadButton = true;
                        }

                        // Runs after the case methods, which are the only places that set
                        // ShouldDeleteNotficationMail.
                        DeleteNotificationMailIfNeeded(transDownInfObj);

                        if (UserSettings.HideCompletedDownloads)
                        {
                            transDownInfObj.IsInvisibleInSideBarWithDelay = true;
                        }
                    }));
                    
                    ControllerTransferManagerStatic.CheckUndownloadedTransfers(null, null);
                    ControllerSystemIOStatic.SaveTransferHistory();

                }
                catch(Exception e)
                {
                    log.Error(e, "Failed to download finished callback!");
                }

                // This sits outside the try, so the entry is dropped even after a failure and
                // CheckForRunningDownloads stops reporting this transfer.
                DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients.Remove(transDownInfObj.ReceivedMessageEntryID);

                log.Trace("Finished to download finished callback.");
            }
        }

        /// <summary>
        /// Adds data depending on handling behind the checkbox value for {Only Files.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        /// <param name="downloadProgressItem"></param>
        /// <param name="fileList"></param>
        /// <param name="pathList"></param>
        internal static void SetTransferDownloadInfoFlagsForFilesOnly(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downloadProgressItem, List<string> fileList, List<string> pathList)
        {
            // CASE: Files only + Error StackPanel
            if (downloadProgressItem.downloadImportSetting.cbAddDataToNotoficationMailspFiles.IsChecked.Value)
            {
                // With add-to-mail checked, the notification mail gets the files in one of two
                // ways. They are attached when CheckThresholdsAndPromptFeedback returned true.
                // Otherwise links are added and HasFilePathLinkInEmail is set, which keeps the
                // folder from being deleted. Without add-to-mail, the mail may be marked for
                // deletion, and all of its attachments are removed.
                transDownInfObj.ShowDownloadButton = false;

                if (transDownInfObj.AttachmentSizeExceedsPromtThreashold)
                {
                    // Attach files to email
                    RedemptionHelper.AddOlEmailAttachmentsViaItemId(
                            transDownInfObj.ReceivedMessageEntryID,
                            pathList
                            );
                }
                else
                {
                    // Set download hint
                    transDownInfObj.HasFilePathLinkInEmail = true;
                    EmailDataHelper.AddFileLinkToEmail(transDownInfObj.ReceivedMessageEntryID, fileList, FileLinkInfoTextReplacementType.RecipientMail);
                }
            }
            else
            {
                transDownInfObj.ShouldDeleteNotficationMail = downloadProgressItem.downloadImportSetting.cbDeleteNotificationMailFilesOnly.IsChecked.Value;
                RedemptionHelper.RemoveAllAttachments(transDownInfObj.ReceivedMessageEntryID);
            }
        }

        /// <summary>
        /// Adds data depending on handling behind the checkbox value for {EML + Files}.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        /// <param name="downloadProgressItem"></param>
        /// <param name="fileList"></param>
        /// <param name="pathList"></param>
        /// <param name="emlFileNameToBeImported"></param>
        internal static void SetTransferDownloadInfoFlagsForEmlAndFiles(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downloadProgressItem, List<string> fileList, List<string> pathList, string emlFileNameToBeImported)
        {
            // Imports the transfer's EML into the recipient's inbox and stores the new message's
            // entry ID in ImportedMessageId, replacing the value passed in. With add-data checked,
            // the other files go into the imported message as attachments or as links. For
            // attachments, the EML's own path is removed from pathList first. Links are built from
            // fileList, which still lists every file, and they mark the folder as in use.
            transDownInfObj.ShowImportButton = true;

            // CASE: EML + Files + Error StackPanel
            if (downloadProgressItem.downloadImportSetting.cbAddDataToImportedEmlspEmlAndFiles.IsChecked.Value)
            {
                transDownInfObj.ShouldDeleteNotficationMail = downloadProgressItem.downloadImportSetting.cbDeleteNotificationMailEmlAndFiles.IsChecked.Value;

                if (transDownInfObj.AttachmentSizeExceedsPromtThreashold)
                {
                    // First remove the eml file from the list so that it will not be added as an atachment.
                    pathList.Remove(transDownInfObj.FolderPath + emlFileNameToBeImported);

                    // Add Data in new imported email
                    transDownInfObj.ImportedMessageId =
                        RedemptionHelper.ImportEmlToInbox(
                            transDownInfObj.FolderPath + "\\\\" + emlFileNameToBeImported,
                            transDownInfObj.RecipientAccount,
                            transDownInfObj.OrigMsgStoreId,
                            transDownInfObj.ImportedMessageId,
                            // add the rest of the files as attachment.
                            pathList);
                }
                else
                {
                    transDownInfObj.ImportedMessageId =
                        RedemptionHelper.ImportEmlToInbox(
                            transDownInfObj.FolderPath + "\\\\" + emlFileNameToBeImported,
                            transDownInfObj.RecipientAccount,
                            transDownInfObj.OrigMsgStoreId,
                            transDownInfObj.ImportedMessageId);

                    pathList.Remove(transDownInfObj.FolderPath + emlFileNameToBeImported);
                    // Add file links
                    EmailDataHelper.AddFileLinkToEmail(transDownInfObj.ImportedMessageId, fileList, FileLinkInfoTextReplacementType.RecipientMail);
                    transDownInfObj.HasFilePathLinkInEmail = true;
                }
            }
            else
            {
                // Add Data in new imported email
                transDownInfObj.ImportedMessageId = RedemptionHelper.ImportEmlToInbox(
                    transDownInfObj.FolderPath + "\\\\" + emlFileNameToBeImported,
                    transDownInfObj.RecipientAccount,
                    transDownInfObj.OrigMsgStoreId,
                    transDownInfObj.ImportedMessageId);
            }
        }

        /// <summary>
        /// Adds data depending on handling behind the checkbox value for {EML}.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        /// <param name="downloadProgressItem"></param>
        /// <param name="emlFileNameToBeImported"></param>
        internal static void SetTransferDownloadInfoFlagsForEmlOnly(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downloadProgressItem, string emlFileNameToBeImported)
        {
            // Only imports the EML. The notification mail is marked for deletion when the EML-only
            // delete box is checked.
            transDownInfObj.ShouldDeleteNotficationMail = downloadProgressItem.downloadImportSetting.cbDeleteNotificationMailEmlOnly.IsChecked.Value;
            transDownInfObj.ShowImportButton = true;
            // Add Data in new imported email
            transDownInfObj.ImportedMessageId = RedemptionHelper.ImportEmlToInbox(
                transDownInfObj.FolderPath + "\\\\" + emlFileNameToBeImported,
                transDownInfObj.RecipientAccount,
                transDownInfObj.OrigMsgStoreId,
                transDownInfObj.ImportedMessageId);
        }

        /// <summary>
        /// Gives back all corressponding user account settings for given {transDownInfObj}.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        internal static AccountSettingsObj GetUserAccountSettings(TransferDownloadInfoObj transDownInfObj)
        {
            // Returns the first user account whose email matches RecipientAccount, ignoring case,
            // or null when none matches; with null, DownloadFinishedCallback skips
            // ProcessSettings.
            log.Debug("Started to get user account settings...");
            AccountSettingsObj accSetObj = null;
            foreach (var userAccount in UserSettings.UserAccounts)
            {
                if (userAccount.EMailAddress.Equals(transDownInfObj.RecipientAccount, StringComparison.OrdinalIgnoreCase))
                {
                    accSetObj = userAccount;
                    break;
                }
            }
            return accSetObj;
        }

        /// <summary>
        /// Gives back the corresponding email filename for the given {transDownInfObj}.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        /// <param name="pathList"></param>
        /// <returns></returns>
        internal static string GetTransferEMLFileName(TransferDownloadInfoObj transDownInfObj, ref List<string> pathList)
        {
            // Picks the EML to import: an .eml name that contains the TrackingId wins, otherwise
            // the last .eml seen, otherwise an empty string. For example, with TrackingId "T1",
            // the names ["a.pdf", "msg.eml", "msg - T1.eml"] give "msg - T1.eml". The EndsWith
            // check is case-sensitive, so a name ending in ".EML" is not picked.
            var fileNameEmlWithTrackingId = "";
            var fileNameEmlWithoutTrackingId = "";

            if (pathList == null)
            {
                pathList = new List<string>();
            }

            foreach (var fileName in transDownInfObj.FileNamesForImport)
            {
                if (fileName.EndsWith(".eml"))
                {
                    if (fileName.Contains(transDownInfObj.TrackingId))
                    {
                        fileNameEmlWithTrackingId = fileName;
                    }
                    else
                    {
                        fileNameEmlWithoutTrackingId = fileName;
                    }
                }

                // Every file, EML or not, is appended as FolderPath plus name; pathList is created
                // first if the caller passed null.
                pathList.Add(transDownInfObj.FolderPath + fileName);
            }

            return !string.IsNullOrEmpty(fileNameEmlWithTrackingId) ? fileNameEmlWithTrackingId : fileNameEmlWithoutTrackingId;
        }

        /// <summary>
        /// Deletes the notifiaction mail if is flag for its deletion is set.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        /// <returns></returns>
        internal static bool DeleteNotificationMailIfNeeded(TransferDownloadInfoObj transDownInfObj)
        {
            // When the flag is set, moves the notification mail to the bin through
            // MoveMailItemToPaperBin, records that in WasDeleteNotficationMail and returns true.
            // Otherwise it returns false and changes nothing.
            if (transDownInfObj.ShouldDeleteNotficationMail)
            {
                log.Trace("Started to delete notification mail ...");
                RedemptionHelper.MoveMailItemToPaperBin(transDownInfObj.ReceivedMessageEntryID);
                log.Trace("Finished to delete notification mail.");
                transDownInfObj.WasDeleteNotficationMail = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checkes if user dialog is needed when the total size of the download is bigger than the threashold.
        /// </summary>
        /// <param name="transDownInfObj"></param>
        /// <returns></returns>
        private static bool CheckThresholdsAndPromptFeedback(TransferDownloadInfoObj transDownInfObj)
        {
            // Decides whether the downloaded files are attached to a mail (true) or only linked
            // (false), using the recipient's size limits in MB, where -1 disables a limit. Above
            // the maximum the user only gets a notice and the result is false. Above the prompt
            // size, Yes gives true and No gives false. Below both limits, or with both disabled,
            // the result is true. Example with max 100 and prompt 50: 120 MB gives false after the
            // notice, 80 MB asks, and 30 MB gives true.
            var maxAttachmentSizeInMB = DynamicDataModelSettings.Instance.GetDictValue<int>(transDownInfObj.RecipientAccount, "keepIncomingAttachmentSizeMax");
            var promptAttachmentSizeInMB = DynamicDataModelSettings.Instance.GetDictValue<int>(transDownInfObj.RecipientAccount, "keepIncomingAttachmentSizePrompt");
            // JsonTotalSize is in bytes, and dividing twice by 1024 gives MB with a fraction; for
            // example, 5,242,880 bytes gives 5.0.
            var totalAttachmentSizeInMB = transDownInfObj.JsonTotalSize / 1024 / 1024;


            log.Debug("Started to check threshold and prompt feedback...");

            if (maxAttachmentSizeInMB != -1)
            {
                // The comparison is strict, so a transfer of exactly the maximum size still
                // passes.
                if (maxAttachmentSizeInMB < totalAttachmentSizeInMB)
                {
                    MessageBox.Show(
                        string.Format(
                            LanguageDictionary.Current.Translate<string>("TransferManagerImportOversize", "Text"),
                            totalAttachmentSizeInMB.ToString("0.0"), maxAttachmentSizeInMB, LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text")));
                    return false;
                }
                else
                {
                    if (promptAttachmentSizeInMB != -1)
                    {
                        if (promptAttachmentSizeInMB < totalAttachmentSizeInMB)
                        {
                            if (MessageBox.Show(
                            string.Format(
                                LanguageDictionary.Current.Translate<string>("TransferManagerImportPromptsize", "Text"),
                                DynamicDataModelSettings.Instance.GetDictValue<int>(transDownInfObj.RecipientAccount, "keepIncomingAttachmentSizePrompt"))
                            , LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Without a maximum, only the prompt threshold applies, with the same Yes/No
                // handling as above.
                if (promptAttachmentSizeInMB != -1)
                {
                    if (promptAttachmentSizeInMB < totalAttachmentSizeInMB)
                    {
                        if (MessageBox.Show(
                        string.Format(
                            LanguageDictionary.Current.Translate<string>("TransferManagerImportPromptsize", "Text"),
                            DynamicDataModelSettings.Instance.GetDictValue<int>(transDownInfObj.RecipientAccount, "keepIncomingAttachmentSizePrompt"))
                        , LanguageDictionary.Current.Translate<string>("NoteMsgBox", "Text"), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Starts the zip download for one transfer. A property copy is taken before the state
        /// flags are reset, which lets UnzipDownload restore the item if extraction is cancelled or
        /// fails. The WebClient is registered under the notification mail's entry ID, and progress
        /// comes from received bytes. On completion, a cancel or error deletes the partial zip and
        /// resets the state; otherwise UnzipDownload takes over.
        /// </summary>
        private static void Download(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downProgItem)
        {
            log.Trace("Started to Download...");

            var transDownInfoCopy = new TransferDownloadInfoObj();
            ObjectHelper.CopyProperties(transDownInfObj, transDownInfoCopy);

            transDownInfObj.InProgress = true;
            transDownInfObj.DataDownloaded = false;
            transDownInfObj.ShowDownloadButton = false;
            transDownInfObj.ShowImportButton = false;
            transDownInfObj.CurrentProgress = 0f;
            transDownInfObj.ProgressTakeover = 0f;

            using (var webClient = new WebClient())
            {
                // Dictionary.Add throws when the key already exists. The previous entry for this
                // mail must therefore have been removed by StopDownload, a completion handler or
                // DownloadFinishedCallback before a new download starts.
                DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients.Add(transDownInfObj.ReceivedMessageEntryID,
                    new Tuple<TransferDownloadInfoObj,WebClient>(transDownInfObj, webClient));

                log.Trace("Started processing of WebClient...");
                double downloaded = 0;

                webClient.DownloadProgressChanged += (s, e) =>
                {
                    downloaded = double.Parse(e.BytesReceived.ToString());
                    // Progress is a percentage of the JSON total size; for example, 2,621,440 of
                    // 5,242,880 bytes gives 50.
                    transDownInfObj.CurrentProgress = downloaded / transDownInfObj.JsonTotalSize * 100;
                };
                webClient.DownloadFileCompleted += (s, e) =>
                {
                    log.Trace("Completed processing of the WebClient!");
                    if (e.Error != null)
                    {
                        log.Error(e.Error, "Failed to process the WebClient!");
                        ControllerExceptionsStatic.ProcessException(e.Error);
                    }

                    // Error and cancel share this reset path; an error has also been reported to
                    // the user just above.
                    if (e.Cancelled || e.Error != null)
                    {
                        log.Trace("Canceled processing of the WebClient!");

                        transDownInfObj.CurrentProgress = 0;
                        transDownInfObj.DataDownloaded = false;
                        transDownInfObj.InProgress = false;
                        DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients.Remove(transDownInfObj.ReceivedMessageEntryID);

                        ControllerSystemIOStatic.SaveTransferHistory();

                        try
                        {
                            File.Delete(transDownInfObj.DownloadedZipLocation);
                        }
                        catch(Exception ex)
                        {
                            log.Error(ex, "Failed to delete zip-file!");
                        }
                    }
                    else
                    {
                        log.Trace("Continue processing of the WebClient...");
                        ControllerDownloadManagerStatic.UnzipDownload(transDownInfObj, downProgItem, transDownInfoCopy);
                    }
                };

                log.Trace("Started WebClient download file async...");
                // The zip is saved directly in FolderPath, with a name made unique by the current
                // Unix time. UnzipDownload and the cancel handler both find it through
                // DownloadedZipLocation.
                transDownInfObj.DownloadedZipLocation = transDownInfObj.FolderPath + "cs-transfer_" + TimeHelper.ConvertToUnixTime(DateTime.Now).ToString() + ".zip";
                // "&get=all" asks for the whole transfer in one file, which UnzipDownload then
                // opens as a zip; the per-file URLs from PreprocessDownload use the file ids
                // instead.
                Uri downloadUrl = new Uri(transDownInfObj.DownloadUrl + "&get=all");

                // The headers must be set before DownloadFileAsync starts the request.
                AddHeaders(transDownInfObj, webClient);

                webClient.DownloadFileAsync(downloadUrl, transDownInfObj.DownloadedZipLocation);

                downProgItem.downloadImportSetting.Visibility = Visibility.Collapsed;
            }

            log.Trace("Finished to Download.");
        }

        /// <summary>
        /// Checkes the mail for a download url. It then adds the mail as download to the download manager.
        /// </summary>
        /// <param name="entryID"></param>
        /// <returns></returns>
        public static bool CheckIncomingMailForCryptshareDownload(string entryID)
        {
            // this method can be called concurrently, take care about side effects when changing thi method
            // it also `uses` other methods not prepared for concurrency 
            lock (_checkIncomingMailForCryptshareDownloadLockObject)
            {
                // Returns true when the mail carries a download-URL header and leads to a new or
                // re-pointed download entry. It returns false for mails already tracked, mails
                // without that header, revocation mails and any failure, which is only logged.
                log.Trace("Started to check incoming mail for cryptshare download...");

                // A mail already tracked by entry ID is skipped before the mail item is even
                // opened.
                if (DynamicDataModelTransferManagerList.Instance.ListOfDownloads.Any(p => p.ReceivedMessageEntryID == entryID))
                {
                    log.Trace("Finished to check incoming mail for cryptshare download.");
                    return false;
                }

                MailItem message = null;

                try
                {
                    message = EmailDataHelper.GetMailItemById(entryID);

                    if (message == null)
                    {
                        log.Warn("Could not get Outlook mail item by id.");
                        return false;
                    }

                    var downloadUrl = RedemptionHelper.SearchForHeaderTag("cs-downloadurl", null, message);
                    var revokeDateTimeString = RedemptionHelper.SearchForHeaderTag(TransferRevocationNotification.RevocationDateTimeHeaderKey, null, message);

                    if (!string.IsNullOrEmpty(downloadUrl))
                    {
                        // Only the part before '?' is logged, so the query part of the URL is not
                        // written to the log.
                        log.Trace("Cryptshare download url " + downloadUrl.Split('?')[0]);

                        var uriQuery = new Uri(downloadUrl);
                        var parsedQuery = HttpUtility.ParseQueryString(uriQuery.Query);
                        // Add attributes for downloading in manager
                        string requestId = parsedQuery.Get("id");
                        // PasswordBased is true when the URL's query has no password parameter.
                        bool passwordBased = string.IsNullOrEmpty(parsedQuery.Get("password"));
                        // An existing entry is matched by its RequestUrl containing this URL. This
                        // works because RequestUrl is this URL followed by
                        // "&product=client.outlook".
                        var existingTransferDownloadData = DynamicDataModelTransferManagerList.Instance.ListOfDownloads.FirstOrDefault(x => x.RequestUrl.Contains(downloadUrl));

                        if (existingTransferDownloadData == null)
                        {
                            var quickEnabled = RedemptionHelper.SearchForHeaderTag("x-cs-quickenabled", null, message);

                            var transferSize = RedemptionHelper.SearchForHeaderTag("cs-transfersize", null, message);
                            var expiry = DateTime.MinValue;

                            //availableUntilString; Format RFC2822; see also http://www.faqs.org/rfcs/rfc2822.html
                            var availableUntilString = RedemptionHelper.SearchForHeaderTag("cs-expirationdate", null, message);

                            // Two expiry headers are read. cs-expirationdate is parsed as RFC 822
                            // by TimeHelper; when it is missing, cs-availableuntil is parsed with
                            // DateTime.Parse in the current culture. A value that fails to parse
                            // is logged and leaves the expiry at DateTime.MinValue, while
                            // AvailableToDateString keeps the raw text.
                            if (string.IsNullOrEmpty(availableUntilString))
                            {
                                availableUntilString = RedemptionHelper.SearchForHeaderTag("cs-availableuntil", null, message);
                                try
                                {
                                    expiry = DateTime.Parse(availableUntilString);
                                }
                                catch(FormatException formatExcep)
                                {
                                    log.Warn(formatExcep, "Invalid date format of cs-availableuntil: '{0}', should be like {1}", availableUntilString, Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern); 
                                }
                            }
                            else
                            {
                                //Format RFC2822 -> see: http://www.faqs.org/rfcs/rfc2822.html
                                try
                                {
                                    expiry = TimeHelper.ConvertRFC822ToDateTime(availableUntilString);
                                }
                                catch (InvalidCastException cast)
                                {
                                    log.Warn(cast, "Failed to convert to RFC822 To Date Time!");
                                }
                            }

                            var transDownInfObj = new TransferDownloadInfoObj(message.Subject, entryID)
                            {
                                PasswordBased = passwordBased,
                                ReceivedDate = message.ReceivedTime,
                                AvailableToDateString = availableUntilString,
                                AvailableToDate = expiry,
                                RequestUrl = downloadUrl + "&product=client.outlook",
                                TotalSize = Convert.ToDouble(transferSize),
                                TrackingId = RedemptionHelper.SearchForHeaderTag(TransferRevocationNotification.TrackingIdHeaderKey, null, message),
                                Sender = !AddinModule.CurrentInstance._isOutlook2007 ? message.Sender.Name : message.SenderName,
                                SenderMailAddress = message.SenderEmailAddress
                            };
                            MailAddress recipientMail = message.GetRecipientFromMailItem();

                            // A mail without a resolvable recipient stops here; the catch below
                            // logs it and the method returns false.
                            if (recipientMail == null)
                                throw new InvalidOperationException("Cannot import a transfer without a valid recipient!");

                            transDownInfObj.RecipientAccount = recipientMail.Address;

                            // Only a value that bool.TryParse accepts ("true" or "false" in any
                            // case) changes IsQuickTransfer.
                            if (bool.TryParse(quickEnabled, out bool isQuickTransfer))
                                transDownInfObj.IsQuickTransfer = isQuickTransfer;

                            transDownInfObj.TransferMetaId = requestId;
                            // Uses the StoreID of the containing folder, or null if the parent is
                            // not a Folder; ImportEmlToInbox later receives it.
                            transDownInfObj.OrigMsgStoreId = (message.Parent as Folder)?.StoreID;
                            transDownInfObj.ReceivedMessageEntryID = entryID;
                            
                            // The mail body is rewritten before the entry is added, so the
                            // rewritten mail already carries the custom link.
                            if (UserSettings.UseCustomUriScheme)
                                ReplaceDownloadUrlWithCustomUri(message, downloadUrl);

                            // The bound collection is changed only on the add-in's main thread,
                            // and new entries go to the top of the list; from any other thread the
                            // new entry is built but not added.
                            if (Thread.CurrentThread == AddinModule.CurrentInstance.MainThread)
                            {
                                DynamicDataModelTransferManagerList.Instance.ListOfDownloads.Insert(0, transDownInfObj);
                            }
                        }
                        else if (!existingTransferDownloadData.ReceivedMessageEntryID.Equals(message.EntryID))
                        {
                            // This is the case when we load a Cryptshare mail with an identical CS transfer id, but belonging to a differnet mail container
                            // like a confidential copy of a transfer.
                            existingTransferDownloadData.ReceivedMessageEntryID = message.EntryID;
                        }

                        // Reached for every mail that carries a download URL, whether its entry is
                        // new or already known.
                        ControllerTransferManagerStatic.ShowTransManager(0, false);
                        return true;
                    }

                    // Reached only for mails without a download URL; a revocation header marks the
                    // tracked download that has the same tracking ID.
                    if (!string.IsNullOrEmpty(revokeDateTimeString))
                    {
                        log.Trace("Is revocation mail (" + entryID + ").");

                        var trackingId = RedemptionHelper.SearchForHeaderTag(TransferRevocationNotification.TrackingIdHeaderKey, null, message);
                        var items = DynamicDataModelTransferManagerList.Instance.ListOfDownloads;

                        MarkDownloadItemAsRevoked(trackingId, revokeDateTimeString, items);
                    }
                }
                catch (Exception e)
                {
                    log.Warn(e, "Failed to checking mail for incoming cryptshare download!");
                }
                finally
                {
                    // The mail's COM reference is released on every path, including the early
                    // returns above.
                    if (message != null)
                        Marshal.ReleaseComObject(message);
                }

                log.Trace("Finished to check incoming mail for cryptshare download.");
                return false;
            }
        }

        /// <summary>
        /// Marks the download item as revoked by the trackingId.
        /// </summary>
        /// <param name="trackingId"></param>
        /// <param name="revokeDateTimeString"></param>
        /// <param name="transferDownloadInfoObject"></param>
        internal static void MarkDownloadItemAsRevoked(string trackingId, string revokeDateTimeString, IEnumerable<TransferDownloadInfoObj> transferDownloadInfoObject)
        {
            // Marks the first download whose non-empty TrackingId equals the given one, compared
            // ordinally and case-sensitively, as revoked with the parsed date. Empty arguments, an
            // unknown tracking ID, or a date that Convert.ToDateTime cannot read in the current
            // culture only produce a warning in the log. Nothing is thrown to the caller.
            try
            {
                log.Trace("Started to mark download as revoked with trackingId: " + trackingId);

                Args.AsRequiredAndNotEmpty(trackingId, "trackingId");
                Args.AsRequiredAndNotEmpty(revokeDateTimeString, "revokeDateTimeString");
                Args.AsRequired(transferDownloadInfoObject, "transferDownloadInfoObject");

                var foundDownloadInfObj = transferDownloadInfoObject.FirstOrDefault(x => !string.IsNullOrEmpty(x.TrackingId) && x.TrackingId.Equals(trackingId));
                if (foundDownloadInfObj == null)
                {
                    log.Trace("Found no download item by using trackin ID " + trackingId);
                    return;
                }

                foundDownloadInfObj.DownloadRevoked = true;
                foundDownloadInfObj.RevokedDate = Convert.ToDateTime(revokeDateTimeString);
            }
            catch(FormatException formatExcep)
            {
                log.Warn(formatExcep, "Failed to mark download item as revoked. The date format of te revocation could not be pased in a DateTime object (" + revokeDateTimeString + ").");
            }
            catch (ArgumentNullException argExcep)
            {
                log.Warn(argExcep, "Failed to mark download item as revoked.");
            }
            catch(ArgumentException argExcep)
            {
                log.Warn(argExcep, "Failed to mark download item as revoked.");
            }
            catch(Exception e)
            {
                log.Warn(e, "Failed to mark download item as revoked.");
            }
        }

        /// <summary>
        /// Rewrites the notification mail's HTML body so that the download link points to a custom
        /// URI, then saves the mail. Without a configured custom URL, the target is a reroute URI
        /// built from the mail's EntryID and the visible text is a translated label. With a
        /// configured custom URL, that URL serves as both the target and the text.
        /// </summary>
        public static void ReplaceDownloadUrlWithCustomUri(MailItem mail, string downloadUrl)
        {
            if (mail == null)
                throw new ArgumentNullException("mail");
            if (string.IsNullOrEmpty(downloadUrl))
                throw new ArgumentException("Download URL is invalid.");

            log.Trace("Started to replace download url with custom uri. DownloadUrl: " + downloadUrl.Split('?')[0]);

            var uriSchemeCustomUrl = UserSettings.UriSchemeCustomUrl;

            string target, newLinkText;

            if (string.IsNullOrEmpty(uriSchemeCustomUrl))
            {
                var uriScheme = "reroute:";
                target = "cryptshare:" + uriScheme + mail.EntryID;

                newLinkText = LanguageDictionary.Current.Translate<string>("ReroutedDownloadLinkLabel", "Text");
            }
            else
            {
                target = uriSchemeCustomUrl;
                newLinkText = uriSchemeCustomUrl;
            }

            // The URL is HTML-encoded before escaping because it appears in the body in encoded
            // form; for example, a query id=1&x=2 appears as id=1&amp;x=2. Regex.Escape then makes
            // characters such as '?' and '.' match literally.
            var escapedDownloadUrl = Regex.Escape(HttpUtility.HtmlEncode(downloadUrl));

            // First pass: an anchor whose href is exactly the URL keeps its surrounding markup
            // through $1 and $3 and gets the new target.
            mail.HTMLBody = Regex.Replace(mail.HTMLBody, "(<a.*href=\")" + "(" + escapedDownloadUrl + ")" + "(\".*>)", "$1" + target + "$3");

            // Second pass: occurrences not bordered by quotes, such as the link's visible text,
            // are replaced by the underlined label, and the captured neighbouring characters are
            // put back.
            mail.HTMLBody = Regex.Replace(mail.HTMLBody, "([^\"])(" + escapedDownloadUrl + ")([^\"])", "$1<span style=\"text-decoration:underline\">" + newLinkText + "</span>$3");

            mail.Save();
        }

        /// <summary>
        /// Fetches the file list from DownloadUrl + "&amp;get" and parses it into JsonFileInfo and
        /// JsonTotalSize before calling JsonRequestCallback. JsonFileInfo is reset to null first
        /// because JsonRequestCallback treats null as a failure. In the response, "totalSize" holds
        /// the size, and every other key holds a nested JSON string whose first key is the file id
        /// and whose first value is the name. For example,
        /// {"totalSize":[1024],"f":["{\"abc\":[\"doc.pdf\"]}"]} gives size 1024 and the entry
        /// ["abc","doc.pdf"].
        /// </summary>
        public static void RequestFileInfosAsync(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downProgItem)
        {
            transDownInfObj.JsonFileInfo = null;

            log.Trace("Start request file infos async...");

            var optionWebClient = new WebClient();
            optionWebClient.DownloadStringCompleted += (s, e) =>
            {
                // The client is disposed inside its own completion handler because it is needed
                // until the request ends.
                optionWebClient.Dispose();
                HttpWebResponse resp = null;
                string lookupKey;

                // A WebException with an HTTP response passes that response on, so
                // JsonRequestCallback can show the status-specific hint. Without a response, as
                // with name-resolution or TLS failures, the error is reported here, using the SSL
                // text for TrustFailure.
                if (e?.Error?.GetType().Name == "WebException")
                {
                    var webexception = (WebException)e.Error;
                    resp = (HttpWebResponse)webexception.Response;
                    if (resp == null)
                    {
                        lookupKey = webexception.Status == WebExceptionStatus.TrustFailure ? "ExceptionDescriptionSslFailure" : "UnknownErrorText";

                        downProgItem.Dispatcher.Invoke(new Action(() =>
                        {
                            ControllerExceptionsStatic.ProcessException(e.Error, LanguageDictionary.Current.Translate<string>(lookupKey, "Text"));
                        }));
                    }

                    JsonRequestCallback(transDownInfObj, downProgItem, resp);
                }
                else if (!string.IsNullOrEmpty(e.Result))
                {
                    var result = new List<List<string>>();

                    //Parse JSON
                    var parsedResult = (Dictionary<string, object[]>)JsonConvert.DeserializeObject(e.Result, typeof(Dictionary<string, object[]>));

                    foreach (KeyValuePair<string, object[]> kvp in parsedResult)
                    {
                        if (kvp.Key.Equals("totalSize"))
                        {
                            transDownInfObj.JsonTotalSize = Convert.ToDouble(kvp.Value[0]);
                        }
                        else
                        {
                            var fileEntry = (Dictionary<string, object[]>)JsonConvert.DeserializeObject(kvp.Value[0].ToString(), typeof(Dictionary<string, object[]>));

                            // Each entry keeps the first id and the first name of its nested
                            // object, with the name passed through DecodeFromUtf8.
                            result.Add(new List<string> { fileEntry.First().Key, fileEntry.First().Value[0].ToString().DecodeFromUtf8() });
                        }
                    }

                    transDownInfObj.JsonFileInfo = result;
                    JsonRequestCallback(transDownInfObj, downProgItem);
                }

                // Asks WPF to re-evaluate command CanExecute states now that the transfer's data
                // has changed.
                CommandManager.InvalidateRequerySuggested();

                log.Trace("Completed to request file infos async.");
            };

            // Display loader
            downProgItem.cpBar.Visibility = System.Windows.Visibility.Visible;
            downProgItem.cpBar.lbState.Content = LanguageDictionary.Current.Translate<string>("DownloadInfoRequestMsg", "Text");

            // string.Format has no placeholders here, so the URL is just DownloadUrl with "&get"
            // appended.
            var downloadInfoUrl = new Uri(string.Format(transDownInfObj.DownloadUrl + "&get"));

            AddHeaders(transDownInfObj, optionWebClient);
            optionWebClient.DownloadStringAsync(downloadInfoUrl);
        }

        /// <summary>
        /// Adds the product key, add-in version and Outlook/OS platform headers to a client. A
        /// quick transfer whose QuickConnectionState is still the enum's default value also sends
        /// the verification token of the client that GetClient returns.
        /// </summary>
        private static void AddHeaders(TransferDownloadInfoObj transferDownload, WebClient webClient)
        {
            string productKey = CS4OutlookConnection.PRODUCT_KEY;
            webClient.Headers.Add("X-CS-ProductKey", productKey);
            webClient.Headers.Add("X-CS-ClientVersion", VersionInfo.Addin);
            webClient.Headers.Add("X-CS-ClientPlatform", VersionInfo.Outlook + ", " + SharedResources.OSVersionInfo.Name);
            if (transferDownload.IsQuickTransfer)
            {
                if (transferDownload.QuickState.QuickConnectionState == default(QuickConnectionState))
                {
                    Client client = transferDownload.GetClient();
                    webClient.Headers.Add("X-CS-VerificationToken", client.VerificationToken);
                }
            }
        }

        /// <summary>
        /// Extracts the downloaded zip on a BackgroundWorker. In order, it renames the EML entry to
        /// carry the tracking ID, moves FolderPath if names would get too long, checks that no
        /// entry leaves the temp folder, extracts to download_source_temp, and moves that folder's
        /// contents up into FolderPath. If the user cancels the move dialog or anything fails, the
        /// pre-download copy of the transfer is restored and the web-client entry is dropped. On
        /// success the zip is deleted and DownloadFinishedCallback runs.
        /// </summary>
        private static void UnzipDownload(TransferDownloadInfoObj transDownInfObj, DownloadProgressItem downProgItem, TransferDownloadInfoObj transDownInfObjCopy)
        {
            using (var zipExtractionBackgroundWorker = new BackgroundWorker())
            {
                zipExtractionBackgroundWorker.WorkerSupportsCancellation = true;

                zipExtractionBackgroundWorker.DoWork += new DoWorkEventHandler((sender, e) =>
                {
                    log.Trace("Started to unzip download {0} ...", transDownInfObj.DownloadedZipLocation);
                    using (ZipFile zip = ZipFile.Read(transDownInfObj.DownloadedZipLocation))
                    {
                        AddTrackingIDToZipEMLFile(transDownInfObj, zip);
                        // Must run before tempExtractPath is built, because it can change
                        // FolderPath.
                        CheckFileNamesAndPathsToLongForZip(transDownInfObj, zip);

                        var tempExtractPath = transDownInfObj.FolderPath + @"download_source_temp\";
                        EnsureZipEntriesStayInFolder(zip, tempExtractPath);
                        // Existing files with the same name in the temp folder are overwritten
                        // without asking.
                        zip.ExtractAll(tempExtractPath, ExtractExistingFileAction.OverwriteSilently);

                        try
                        {
                            downProgItem.Dispatcher.Invoke(new Action(() =>
                            {
                                // The close button stays disabled while files are moved, and the
                                // finally block re-enables it on every outcome.
                                downProgItem.tbCloseButton.IsEnabled = false;
                            }));

                            // UIOption.AllDialogs shows the shell's progress and conflict dialogs.
                            // A Cancel there throws OperationCanceledException, which marks the
                            // worker as cancelled.
                            FileSystem.MoveDirectory(transDownInfObj.FolderPath + @"download_source_temp\",
                                transDownInfObj.FolderPath, UIOption.AllDialogs);
                        }
                        catch(OperationCanceledException)
                        {
                            e.Cancel = true;
                            return;
                        }
                        finally
                        {
                            downProgItem.Dispatcher.Invoke(new Action(() =>
                            {
                                downProgItem.tbCloseButton.IsEnabled = true;
                            }));
                        }

                        // Removes the temp folder if the move left it behind.
                        if (Directory.Exists(tempExtractPath))
                        {
                            Directory.Delete(tempExtractPath, true);
                        }   
                    }
                });

                zipExtractionBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, e) =>
                {
                    if (e.Cancelled)
                    {
                        // The user canceled the operation.
                        log.Trace("Canceled to extracting zip!");
                        // Restores every property from the copy taken in Download, so the item
                        // returns to its state before the download began.
                        ObjectHelper.CopyProperties(transDownInfObjCopy, transDownInfObj);
                        DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients.Remove(transDownInfObj.ReceivedMessageEntryID);
                    }
                    else
                    {
                        if (e.Error != null)
                        {
                            // There was an error during the operation.                        
                            ObjectHelper.CopyProperties(transDownInfObjCopy, transDownInfObj);
                            DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients.Remove(transDownInfObj.ReceivedMessageEntryID);
                            ControllerExceptionsStatic.ProcessException(e.Error);
                        }
                        else
                        {
                            log.Trace("Finished to extracting zip.");

                            // Delete data
                            log.Trace("Start to delete zip ...");
                            try
                            {
                                // The zip is deleted before the import runs; a failure here is
                                // only logged and does not stop the import.
                                File.Delete(transDownInfObj.DownloadedZipLocation);
                            }
                            catch (Exception ex)
                            {
                                log.Error(ex, "Failed to delete zip!");
                            }
                            log.Trace("Finished to delete zip.");

                            DownloadFinishedCallback(transDownInfObj, downProgItem);
                        }
                    }
                });

                zipExtractionBackgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Adds the transferID (= trackingID) to all mail attachments in the zipped mail.
        /// It is important that the transferID in in the file, because some malicious mail containers will try to send an invalid mail in order to obtain the transferID.
        /// </summary>
        internal static void AddTrackingIDToZipEMLFile(TransferDownloadInfoObj transDownInfObj, ZipFile zip)
        {
            // Renames every entry whose name appears in CONFIDENTIAL_MESSAGE_NAMING (ignoring
            // case) so that it carries the tracking ID before its extension, and updates the same
            // slot in FileNamesForImport. If "message.eml" were in that list, with TrackingId "T1"
            // it would become "message - T1.eml". The zip is saved only when something was
            // renamed, and the new name is the one GetTransferEMLFileName prefers.
            bool changedZip = false;

            log.Trace("Started to add tracking id to zip eml file from zipname: " + zip.Name);

            //Take control over filename
            for (int i = 0; i < zip.Entries.Count; i++)
            {
                if (ConstantsModel.CONFIDENTIAL_MESSAGE_NAMING.Contains(zip[i].FileName, StringComparer.OrdinalIgnoreCase))
                {
                    log.Trace("Original filename: " + zip[i].FileName);
                    var fileNameIndex = transDownInfObj.FileNamesForImport.IndexOf(zip[i].FileName);
                    zip[i].FileName =
                        Path.GetFileNameWithoutExtension(zip[i].FileName) +
                        " - " + transDownInfObj.TrackingId + // to prevent someone getting the transferID from any potential mail container, inject it into the eml file
                        Path.GetExtension(zip[i].FileName);
                    transDownInfObj.FileNamesForImport[fileNameIndex] = zip[i].FileName;
                    log.Trace("New filename: " + zip[i].FileName);
                    changedZip = true;
                }
            }

            if (changedZip)
            {
                zip.Save();
            }
        }
        /// <summary>
        /// Throws InvalidDataException before any extraction when an entry's resolved path lies
        /// outside the folder. The base path gets a trailing separator, so a sibling like C:\x\tmp2
        /// cannot pass as being inside C:\x\tmp. For example, an entry named ..\a.txt resolves to
        /// the parent folder and is rejected.
        /// </summary>
        private static void EnsureZipEntriesStayInFolder(ZipFile zip, string folder)
        {
            var basePath = Path.GetFullPath(folder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            foreach (ZipEntry zipEntry in zip.Entries)
            {
                var targetPath = Path.GetFullPath(Path.Combine(basePath, zipEntry.FileName));
                if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException(string.Format("Zip entry '{0}' lies outside the extraction folder.", zipEntry.FileName));
                }
            }
        }

        /// <summary>
        /// If any entry name plus FolderPath reaches 255 characters, FolderPath is replaced by a
        /// folder with a random 12-character name beside the current one, and checking stops at
        /// that first hit. For example, C:\d\some-long-folder-name\ becomes C:\d\ plus a random
        /// name and a backslash. Only the extraction target changes; the zip stays where
        /// DownloadedZipLocation points.
        /// </summary>
        internal static void CheckFileNamesAndPathsToLongForZip(TransferDownloadInfoObj transDownInfObj, ZipFile zip)
        {
            foreach (ZipEntry zipEntry in zip.Entries)
            {
                if (transDownInfObj.FolderPath.Length + zipEntry.FileName.Length >= 255)
                {
                    log.Debug(string.Format("Check file names and paths to long for zip has {0} chars, but must have maximal 254 chars!", transDownInfObj.FolderPath.Length + zipEntry.FileName.Length));
                    DirectoryInfo parentDir = null;
                    if (transDownInfObj.FolderPath.EndsWith(@"\"))
                    {
                        parentDir = Directory.GetParent(Directory.GetParent(transDownInfObj.FolderPath).ToString());
                    }
                    else
                    {
                        parentDir = Directory.GetParent(transDownInfObj.FolderPath);
                    }
                    transDownInfObj.FolderPath = parentDir?.ToString() + @"\" + Path.GetRandomFileName() + @"\";
                    log.Trace("New folderpath " + transDownInfObj.FolderPath + "!");
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null rather than an empty dictionary, so callers test for null to learn that
        /// nothing is running.
        /// </summary>
        public static Dictionary<string, Tuple<TransferDownloadInfoObj, WebClient>> CheckForRunningDownloads()
        {
            return DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients.Count > 0 ? DynamicDataModelTransferManagerList.Instance.ListOfDownloadWebClients : null;
        }

        /// <summary>
        /// Probes uri + "&amp;get" with the verification token and reports whether the server
        /// answered with a success status. Any exception, including a network failure, counts as
        /// not accessible. ConfigureAwait(false) lets the rest of the method run off the caller's
        /// context.
        /// </summary>
        internal static async Task<bool> TransferIsQuickAccessible(Uri uri, string verificationToken)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.DefaultRequestHeaders.Add("X-CS-VerificationToken", verificationToken);
                    HttpResponseMessage response = await client.GetAsync(uri + "&get").ConfigureAwait(false);
                    return response.IsSuccessStatusCode;
                }
                catch (Exception e)
                {
                    log.Trace("Failed to GET {0}, assuming that transfer is not accessible via QUICK verification token: " + e?.ToString(), uri.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// Converts the given htpp status code into the corresponding look up key.
        /// Upper case letters are used for readabilty.
        /// </summary>
        /// <param name="httpCode"></param>
        /// <returns></returns>
        internal static string GetLookUpKey(HttpStatusCode httpCode)
        {
            // Maps a server status code to a language-dictionary key; for example, 410 Gone gives
            // "TransferDeletedText", and any code not listed, such as 500, gives
            // "UnknownErrorText".
            switch (httpCode)
            {
                case HttpStatusCode.BadRequest: return "NoTransferIdText";
                case HttpStatusCode.Unauthorized: return "WrongPasswordText";
                case HttpStatusCode.Forbidden: return "TransferLockedText";
                case HttpStatusCode.NotFound: return "TransferNotFoundText";
                case HttpStatusCode.Gone: return "TransferDeletedText";
                case HttpStatusCode.PreconditionFailed: return "IDProviderTransferText";
                default: return "UnknownErrorText";
            }
        }
    }
}
