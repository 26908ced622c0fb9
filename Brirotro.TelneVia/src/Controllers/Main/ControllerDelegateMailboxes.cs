using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using NLog;
using Redemption;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Models.Main;

namespace Brirotro.TelneVia.Controllers.Main
{
    public class ControllerDelegateMailboxes
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        private static readonly object lockCallback = new object();

        /// <summary>
        /// To check if the delegate smtp is present int the outlook account settings list.
        /// If present, it will remove it.
        /// </summary>
        /// <param name="smtp">
        /// Smtp address of the delegate account.
        /// </param>
        public static void RemoveDelegateMailbox(string smtp)
        {
            log.Debug($"Start to remove delegate mailbox for smtp '{smtp}'");

            // Remove from available Outlook account from account settings dialog box.
            foreach (var item in PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.Where(x => x.AccountEmail.ToLower() == smtp.ToLower()).ToList())
            {
                PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.Remove(item);
            }

            // Remove from user account list ( By Edit Settings dialog)
            foreach (var item in PersistentDataModelUserSettings.Instance.UserAccounts.Where(x => x.EMailAddress.ToLower() == smtp.ToLower()).ToList())
            {
                PersistentDataModelUserSettings.Instance.UserAccounts.Remove(item);
            }
        }

        /// <summary>
        /// Delegete for getting subscribe of new mail received.
        /// Emits the entryID for the new mail.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="entryID">
        /// Entry ID of the new mail item.
        /// </param>
        public delegate void NewMailDelegate(object sender, string entryID);

        /// <summary>
        /// Observer list for delegate outlook mailboxes.
        /// </summary>
        private static ConcurrentDictionary<string, Tuple<DateTime, NewMailDelegate>> DelegateMailboxObserverList;

        /// <summary>
        /// Search delay timer for delegate mailboxes.
        /// </summary>
        private static System.Windows.Forms.Timer _observeTimer;

        /// <summary>
        /// To register the delegate mailboxes.
        /// </summary>
        /// <param name="smtp">
        /// The smtp address of the delegate account.
        /// </param>
        /// <param name="lastScan">
        /// Last scan time (Convert from UTC).
        /// </param>
        /// <param name="newMailDelegate">
        /// NewMailDelegate.
        /// </param>
        public static void RegisterDelegateMailbox(string smtp, DateTime lastScan, NewMailDelegate newMailDelegate)
        {
            log.Debug($"Start to register delegate mailbox for smtp '{smtp}'");

            if (DelegateMailboxObserverList == null)
            {
                DelegateMailboxObserverList = new ConcurrentDictionary<string, Tuple<DateTime, NewMailDelegate>>(StringComparer.OrdinalIgnoreCase);
            }

            if (!DelegateMailboxObserverList.ContainsKey(smtp))
            {
                DelegateMailboxObserverList.TryAdd(smtp, new Tuple<DateTime, NewMailDelegate>(lastScan, newMailDelegate));
            }

            if (_observeTimer == null)
            {
                _observeTimer = new System.Windows.Forms.Timer();
                _observeTimer.Interval = PersistentDataModelUserSettings.Instance.SearchDelayTimerSecondsDelegateMailbox * 1000;
                _observeTimer.Tick += ScanForNewMailsInDelegateMailboxes;
                _observeTimer.Start();
            }
        }

        /// <summary>
        /// To scan for new items from delagate mailboxes.
        /// </summary>
        /// <param name="sender">
        /// Event sender.
        /// </param>
        /// <param name="e">
        /// Event Args.
        /// </param>
        public static void ScanForNewMailsInDelegateMailboxes(object sender, EventArgs e)
        {
            RDOSession rdoSession = null;
            RDOStores rdoStores = null;
            RDOStore rdoStore = null;
            RDOFolder rdoFolder = null;

            try
            {
                if (DelegateMailboxObserverList?.Count <= 0)
                {
                    return;
                }

                log.Trace("Start to scan for delegate mailbox ...");

                rdoSession = RedemptionHelper.GetRDOSession();
                if (rdoSession == null)
                {
                    return;
                }

                rdoStores = rdoSession.Stores;
                if (rdoStores == null)
                {
                    log.Trace("Finished scan for delegate mailboxes - rdoStores were unavailable.");
                    return;
                }

                for (int i = 1; i <= rdoStores.Count; i++)
                {
                    rdoStore = rdoStores[i];
                    if (rdoStore != null && rdoStore.StoreAccount?.AccountType == rdoAccountType.atExchange)
                    {
                        ScanForNewMailsInDelegateMailboxesBackgroundWorker(rdoStore, rdoFolder);
                    }
                    else if (rdoStore != null)
                    {
                        Marshal.ReleaseComObject(rdoStore);
                    }
                }

                log.Trace("Successfully scanned for delegate mailboxes!");
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to scan for new mail in delegate mailbox!");
            }
            finally
            {
                if (rdoStores != null)
                {
                    Marshal.ReleaseComObject(rdoStores);
                }

                if (rdoSession != null)
                {
                    Marshal.ReleaseComObject(rdoSession);
                }
            }
        }

        /// <summary>
        /// Initializes to scan for all items till date (From User last scan till the current time).
        /// </summary>
        /// <param name="rdoStore">
        /// RDOStore object.
        /// </param>
        /// <param name="rdoFolder">
        /// RDOFolder object.
        /// </param>
        private static void ScanForNewMailsInDelegateMailboxesBackgroundWorker(RDOStore rdoStore, RDOFolder rdoFolder)
        {
            using (var backgroundWorker = new System.ComponentModel.BackgroundWorker())
            {
                backgroundWorker.DoWork += (sender, e) =>
                {
                    var exchangeStore = rdoStore as RDOExchangeMailboxStore;
                    if (exchangeStore != null)
                    {
                        if (exchangeStore.Owner?.SMTPAddress != null && DelegateMailboxObserverList.ContainsKey(exchangeStore.Owner.SMTPAddress))
                        {
                            var lastScan = DelegateMailboxObserverList[exchangeStore.Owner.SMTPAddress].Item1;
                            var scanStart = DateTime.Now;

                            rdoFolder = rdoStore.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
                            if (rdoFolder != null)
                            {
                                e.Result = RedemptionHelper.GetAllEntryIdsTillDateSync(rdoFolder, lastScan);
                                DelegateMailboxObserverList[exchangeStore.Owner.SMTPAddress] = new Tuple<DateTime, NewMailDelegate>(scanStart, DelegateMailboxObserverList[exchangeStore.Owner.SMTPAddress].Item2);
                            }
                        }
                    }
                };

                backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    if (rdoFolder != null)
                    {
                        Marshal.ReleaseComObject(rdoFolder);
                    }

                    Marshal.ReleaseComObject(rdoStore);

                    if (e.Cancelled)
                    {
                        log.Debug("Cancelled to scan for delegate mailboxes!");
                        return;
                    }

                    if (e.Error != null)
                    {
                        log.Warn(e.Error, "Failed to scan for delegate mailboxes!");
                        return;
                    }

                    log.Trace("Finished searching for the entry ID.");
                    ScanForNewMailsInDelegateMailboxesCallback(e.Result as List<string>);
                };

                log.Debug("Start to scan for new mails in delegate mailboxes background worker asynchron...");
                backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Emits the all the entry Id's for items in observer list.
        /// </summary>
        /// <param name="resultList">
        /// Result entry ID list.
        /// </param>
        public static void ScanForNewMailsInDelegateMailboxesCallback(List<string> resultList)
        {
            lock (lockCallback)
            {
                log.Trace("Start to scan for new mails in delegate mailboxes callback.");

                if (resultList != null)
                {
                    foreach (var entryId in resultList)
                    {
                        AddinModuleEvents.Instance.adxOutlookEvents_NewMailEx(null, entryId);
                    }
                }
            }
        }

        /// <summary>
        /// To get folder items from the delegated mailbox.
        /// </summary>
        /// <param name="folderType">
        /// RDO Default folder.
        /// </param>
        /// <param name="resultList">
        /// Resutl list.
        /// </param>
        /// <param name="searchTillDate">
        /// Search till date.
        /// </param>
        /// <param name="smtpAddress">
        /// Smtp address.
        /// </param>
        /// <param name="maximumItemsToSearch">
        /// Maximum items to scan.
        /// </param>
        /// <returns>
        /// Result list from the delegate mailboxes items.
        /// </returns>
        public static List<string> GetDelegateMailboxFolderItems(rdoDefaultFolders folderType, List<string> resultList, DateTime searchTillDate, string smtpAddress, int maximumItemsToSearch)
        {
            RDOSession rdoSession = null;
            RDOStores rdoStores = null;
            RDOStore rdoStore = null;
            RDOFolder rdoFolder = null;
            RDOMail rdoMail = null;

            log.Trace("Start to get delegate mailbox folder items...");

            try
            {
                if (DelegateMailboxObserverList.Count <= 0)
                {
                    log.Trace("No Subscribed to mailbox.");
                    return resultList;
                }

                log.Trace("Start to scan for delegate mailbox...");

                rdoSession = RedemptionHelper.GetRDOSession();

                rdoStores = rdoSession.Stores;
                if (rdoStores == null)
                {
                    log.Trace("rdoStores is null.");
                    return resultList;
                }

                for (int i = 1; i <= rdoStores.Count; i++)
                {
                    rdoStore = rdoStores[i];
                    if (rdoStore != null)
                    {
                        var exchangeMailboxStore = rdoStore as RDOExchangeMailboxStore;

                        if (exchangeMailboxStore != null && exchangeMailboxStore.Owner?.SMTPAddress != null && exchangeMailboxStore.Owner.SMTPAddress.ToLower().Equals(smtpAddress.ToLower()))
                        {
                            rdoFolder = rdoStore.GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
                            if (rdoFolder != null)
                            {
                                RDOItems rdoItems = rdoFolder.Items;
                                log.Trace("Start sorting rdofolder items to 'ReceiveTime' descending.");
                                rdoItems.Sort("ReceivedTime", true);

                                GetDelegateMailboxFolderItemsHandleItems(rdoItems, rdoMail, resultList, searchTillDate, maximumItemsToSearch);

                                Marshal.ReleaseComObject(rdoFolder);
                                rdoFolder = null;
                            }
                        }

                        Marshal.ReleaseComObject(rdoStore);
                        rdoStore = null;
                    }
                }
                return resultList;
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to get delegate mailbox folder items!");
            }
            finally
            {
                if (rdoMail != null)
                {
                    Marshal.ReleaseComObject(rdoMail);
                }

                if (rdoFolder != null)
                {
                    Marshal.ReleaseComObject(rdoFolder);
                }

                if (rdoStore != null)
                {
                    Marshal.ReleaseComObject(rdoStore);
                }

                if (rdoStores != null)
                {
                    Marshal.ReleaseComObject(rdoStores);
                }

                if (rdoSession != null)
                {
                    Marshal.ReleaseComObject(rdoSession);
                }
            }

            return resultList;
        }

        /// <summary>
        /// To handle the RDO Mail items and adds to result list.
        /// </summary>
        /// <param name="rdoItems">
        /// Rdo items list.
        /// </param>
        /// <param name="rdoMail">
        /// Rdo mail object.
        /// </param>
        /// <param name="resultList">
        /// Addin result list.
        /// </param>
        /// <param name="searchTillDate">
        /// Search till date.
        /// </param>
        /// <param name="maximumItemsToSearch">
        /// Maximum items to search.
        /// </param>
        private static void GetDelegateMailboxFolderItemsHandleItems(RDOItems rdoItems, RDOMail rdoMail, List<string> resultList, DateTime searchTillDate, int maximumItemsToSearch)
        {
            log.Debug($"Start to get delegate mailbox folder items...");

            for (int i = 1; i <= rdoItems.Count; i++)
            {
                var item = rdoItems[i];
                if (item is RDOMail)
                {
                    rdoMail = item as RDOMail;
                    if (rdoMail != null)
                    {
                        if (rdoMail.ReceivedTime >= searchTillDate && maximumItemsToSearch > 0)
                        {
                            resultList.Add(rdoMail.EntryID);
                            maximumItemsToSearch--;
                        }
                        else
                        {
                            Marshal.ReleaseComObject(rdoMail);
                            return;
                        }

                        Marshal.ReleaseComObject(rdoMail);
                    }
                }
            }
        }
    }

}
