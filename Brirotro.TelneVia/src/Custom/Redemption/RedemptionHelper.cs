using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using NLog;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Exception = System.Exception;

namespace Brirotro.TelneVia.Custom.Redemption
{
    /// <summary>Static helpers over the Redemption session of the Outlook the add-in runs in.</summary>
    public static class RedemptionHelper
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        private const string MimeHeaderSchemaName = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";
        private const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
        private const int olRFC822 = 1024;

        #region session, stores and accounts

        /// <summary>A Redemption session on the MAPI session of Outlook; null if there is none.</summary>
        public static RDOSession GetRDOSession()
        {
            try
            {
                var rdoSession = new RDOSession();
                rdoSession.MAPIOBJECT = AddinModule.CurrentInstance.OutlookApp.Session.MAPIOBJECT;
                return rdoSession;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to get the RDO session!");
                return null;
            }
        }

        public static RDOMail GetRDOmailFromOutlookMail(MailItem mailItem, RDOSession rdoSession = null)
        {
            log.Trace("Getting RDOMail of Outlook mail {0}...", mailItem.EntryID);
            return (rdoSession ?? GetRDOSession()).GetMessageFromID(mailItem.EntryID);
        }

        /// <summary>The SMTP address a store belongs to: the owner of an Exchange mailbox, else the name of the store's account.</summary>
        private static string GetSmtpAddressOfStore(RDOStore rdoStore)
        {
            return rdoStore is RDOExchangeMailboxStore exchangeStore ? exchangeStore.Owner?.SMTPAddress : rdoStore.StoreAccount?.Name;
        }

        private static RDOStore GetStoreBySmtpAddress(string smtpAddress)
        {
            var rdoStores = GetRDOSession().Stores;
            for (int i = 1; i <= rdoStores.Count; i++)
            {
                if (string.Equals(GetSmtpAddressOfStore(rdoStores[i]), smtpAddress, StringComparison.OrdinalIgnoreCase))
                {
                    return rdoStores[i];
                }
            }

            log.Warn("No store was found for {0}.", smtpAddress);
            return null;
        }

        public static RDOFolder GetDefaultFolderFromSmtpAddress(string smtpAddress, rdoDefaultFolders folderType)
        {
            log.Trace("Getting default folder {0} of {1}...", folderType, smtpAddress);
            return GetStoreBySmtpAddress(smtpAddress)?.GetDefaultFolder(folderType);
        }

        public static RDOFolder GetDefaultAccountFolder(rdoDefaultFolders folderType)
        {
            return GetRDOSession().GetDefaultFolder(folderType);
        }

        public static RDOExchangeMailboxStore GetRdoExchangeStoreBySmtpAddress(string smtpAddress)
        {
            return GetStoreBySmtpAddress(smtpAddress) as RDOExchangeMailboxStore;
        }

        public static RDOAccount GetRdoAccountBySmtpAddress(string smtpAddress)
        {
            foreach (RDOAccount rdoAccount in GetRDOSession().Accounts)
            {
                if (rdoAccount.Name.Equals(smtpAddress, StringComparison.OrdinalIgnoreCase))
                {
                    return rdoAccount;
                }
            }

            return null;
        }

        public static Account GetOutlookAccountBySmtpAddress(string smtpAddress)
        {
            foreach (Account account in AddinModule.CurrentInstance.OutlookApp.Session.Accounts)
            {
                if (string.Equals(account.SmtpAddress, smtpAddress, StringComparison.OrdinalIgnoreCase))
                {
                    return account;
                }
            }

            return null;
        }

        /// <summary>The SMTP address of the default store's account.</summary>
        public static string GetStandardAccountSMTPAddress()
        {
            return GetSmtpAddressOfStore(GetRDOSession().Stores.DefaultStore);
        }

        public static ObservableCollection<AccountListObj> GetPrimaryUserAccount()
        {
            return new ObservableCollection<AccountListObj> { new AccountListObj(GetStandardAccountSMTPAddress()) };
        }

        /// <summary>The Outlook accounts and the delegate Exchange mailboxes opened in the profile.</summary>
        public static ObservableCollection<AccountListObj> GetListOfAllUserAccount(NameSpace nameSpace, RDOSession rdoSession)
        {
            var accounts = new ObservableCollection<AccountListObj>();
            foreach (Account account in nameSpace.Accounts)
            {
                accounts.Add(new AccountListObj(account.SmtpAddress));
            }

            var rdoStores = rdoSession.Stores;
            for (int i = 1; i <= rdoStores.Count; i++)
            {
                if (rdoStores[i] is RDOExchangeMailboxStore exchangeStore && exchangeStore.StoreKind == TxStoreKind.skDelegateExchangeMailbox && exchangeStore.Owner != null)
                {
                    accounts.Add(new AccountListObj(exchangeStore.Owner.SMTPAddress) { IsDelegateMailbox = true, DelegateX500Address = exchangeStore.Owner.Address, DelegateName = exchangeStore.Owner.Name });
                }
            }

            return accounts;
        }

        public static string GetSmtpAddressFromStoreId(string storeId)
        {
            return GetSmtpAddressOfStore(GetRDOSession().GetStoreFromID(storeId));
        }

        public static string GetSmtpSenderAddressFromOutlookItemViaExchangeServer(MailItem mailItem)
        {
            var sender = mailItem.Sender;
            var exchangeUser = sender.GetExchangeUser();
            return exchangeUser != null ? exchangeUser.PrimarySmtpAddress : sender.Address;
        }

        #endregion

        #region mails

        /// <summary>Copies the mail into a new mail of the folder.</summary>
        public static RDOMail CopyRdoMailItem(RDOMail rdoMail, RDOFolder targetFolder)
        {
            log.Trace("Copying mail {0}...", rdoMail.EntryID);
            var copy = targetFolder.Items.Add("IPM.Note");
            rdoMail.CopyTo(copy);
            copy.Save();
            return copy;
        }

        public static void DeleteMailItem(string entryId)
        {
            try
            {
                log.Trace("Deleting mail {0}...", entryId);
                GetRDOSession().GetMessageFromID(entryId).Delete();
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to delete mail {0}!", entryId);
            }
        }

        public static void MoveMailItemToPaperBin(string entryId)
        {
            try
            {
                log.Trace("Moving mail {0} to the deleted items...", entryId);
                GetRDOSession().GetMessageFromID(entryId).Delete(redDeleteFlags.dfMoveToDeletedItems);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to move mail {0} to the deleted items!", entryId);
            }
        }

        public static void AddXHeaderToRdoMailItem(RDOMail rdoMail, string key, string value)
        {
            rdoMail[MimeHeaderSchemaName + key] = value;
        }

        public static void AddXHeaderToOlMailItem(MailItem mailItem, string key, string value)
        {
            mailItem.PropertyAccessor.SetProperty(MimeHeaderSchemaName + key, value);
        }

        /// <summary>The value of a header of a received mail ("" if it has none): in the given headers, else in the mail's transport headers.</summary>
        public static string SearchForHeaderTag(string headerName, string mailHeader, MailItem mailItem)
        {
            try
            {
                string headers = mailHeader ?? mailItem.PropertyAccessor.GetProperty(PR_TRANSPORT_MESSAGE_HEADERS);
                return SmtpHelper.SearchForHeaderTag(headerName, headers);
            }
            catch (Exception ex)
            {
                log.Trace(ex, "No transport headers found in mail item.");
                return "";
            }
        }

        /// <summary>Sets the active account as the sender of the mail.</summary>
        public static void SetSenderSmtpAddress(RDOMail rdoMail, AccountSettingsObj accSetObj)
        {
            rdoMail.SenderEmailAddress = accSetObj.EMailAddress;
            rdoMail.SentOnBehalfOfEmailAddress = accSetObj.EMailAddress;
        }

        /// <summary>Sets the category on the mail and adds it with its color to Outlook's categories if needed.</summary>
        public static void SetCategory(string name, int color, RDOMail rdoMail)
        {
            try
            {
                var categories = AddinModule.CurrentInstance.OutlookApp.Session.Categories;
                if (categories[name]?.Color != (OlCategoryColor)color)
                {
                    if (categories[name] != null)
                        categories.Remove(name);
                    categories.Add(name, color);
                }
                rdoMail.Categories = name;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to set category!");
            }
        }

        /// <summary>Saves the mail as the confidential message (.eml) in a new temp folder.</summary>
        /// <returns>The path of the .eml file.</returns>
        public static string SaveEmlToTemp(RDOMail rdoMail, TransferSettingsObj transSettingsObj)
        {
            var tempPath = Path.Combine(ApplicationPathController.GetAppDataLocalTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempPath);
            var emlPath = Path.Combine(tempPath, ConstantsModel.CONFIDENTIAL_MESSAGE_NAMING.First());
            log.Debug("Saving confidential message to {0}...", emlPath);
            rdoMail.SaveAs(emlPath, olRFC822);
            return emlPath;
        }

        /// <summary>Imports an .eml file into the Inbox of the store of the original mail (or of the account) as a received mail, in place of an earlier import.</summary>
        /// <returns>The EntryID of the imported mail.</returns>
        public static string ImportEmlToInbox(string emlPath, string recipientAccount, string storeId, string importedMessageId, List<string> attachmentPaths = null)
        {
            log.Debug("Importing {0} into the Inbox of {1}...", emlPath, recipientAccount);
            if (!string.IsNullOrEmpty(importedMessageId))
            {
                DeleteMailItem(importedMessageId);
            }

            var inbox = string.IsNullOrEmpty(storeId)
                ? GetDefaultFolderFromSmtpAddress(recipientAccount, rdoDefaultFolders.olFolderInbox)
                : GetRDOSession().GetStoreFromID(storeId).GetDefaultFolder(rdoDefaultFolders.olFolderInbox);
            var rdoMail = inbox.Items.Add("IPM.Note");
            rdoMail.Import(emlPath, olRFC822);
            rdoMail.Sent = true;
            if (attachmentPaths != null)
            {
                AddEmailAttachments(rdoMail, attachmentPaths);
            }
            rdoMail.Save();
            return rdoMail.EntryID;
        }

        /// <summary>The EntryIDs of the folder's mails received since the date, newest first.</summary>
        public static List<string> GetAllEntryIdsTillDateSync(RDOFolder rdoFolder, DateTime tillDate)
        {
            var entryIds = new List<string>();
            var rdoItems = rdoFolder.Items;
            rdoItems.Sort("ReceivedTime", true);
            for (int i = 1; i <= rdoItems.Count && rdoItems[i].ReceivedTime >= tillDate; i++)
            {
                entryIds.Add(rdoItems[i].EntryID);
            }

            return entryIds;
        }

        /// <summary>The EntryIDs of the mails received since the date in all folders of the stores of the given accounts; stops when the worker is cancelled.</summary>
        public static List<string> GetAllEmailEntryIdsTillDateRecursively(DateTime tillDate, List<string> smtpAddresses, DoWorkEventArgs e, object sender)
        {
            var entryIds = new List<string>();
            foreach (var smtpAddress in smtpAddresses)
            {
                var rdoStore = GetStoreBySmtpAddress(smtpAddress);
                if (rdoStore != null)
                {
                    foreach (RDOFolder rdoFolder in rdoStore.IPMRootFolder.Folders)
                    {
                        AddEntryIdsTillDateRecursively(rdoFolder, tillDate, entryIds, e, (BackgroundWorker)sender);
                    }
                }
            }

            return entryIds;
        }

        private static void AddEntryIdsTillDateRecursively(RDOFolder rdoFolder, DateTime tillDate, List<string> entryIds, DoWorkEventArgs e, BackgroundWorker worker)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            entryIds.AddRange(GetAllEntryIdsTillDateSync(rdoFolder, tillDate));
            foreach (RDOFolder subFolder in rdoFolder.Folders)
            {
                AddEntryIdsTillDateRecursively(subFolder, tillDate, entryIds, e, worker);
            }
        }

        #endregion

        #region attachments

        public static void AddEmailAttachments(RDOMail rdoMail, List<string> filePaths)
        {
            foreach (var filePath in filePaths)
            {
                log.Trace("Attaching {0}...", filePath);
                rdoMail.Attachments.Add(filePath);
            }
        }

        public static void AddEmailAttachments(RDOMail rdoMail, IEnumerable<AttachmentObj> attachments)
        {
            AddEmailAttachments(rdoMail, attachments.Select(x => x.FilePath).ToList());
        }

        public static void AddOlEmailAttachmentsViaItemId(string entryId, List<string> filePaths)
        {
            var rdoMail = GetRDOSession().GetMessageFromID(entryId);
            AddEmailAttachments(rdoMail, filePaths);
            rdoMail.Save();
        }

        public static void RemoveAllAttachments(string entryId)
        {
            var rdoMail = GetRDOSession().GetMessageFromID(entryId);
            rdoMail.Attachments.Clear();
            rdoMail.Save();
        }

        /// <summary>Removes all attachments of the mail; each is saved to the temp folder and listed (name, path, size).</summary>
        public static void RemoveAllAttachments(MailItem olMailItem, List<Tuple<string, string, int>> addedAttachments)
        {
            var attachments = olMailItem.Attachments;
            for (int i = attachments.Count; i >= 1; i--)
            {
                var attachment = attachments[i];
                addedAttachments.Add(Tuple.Create(attachment.FileName, SaveSingleAttachmentToTemp(attachment, olMailItem), attachment.Size));
                attachment.Delete();
            }
        }

        /// <summary>Saves the attachment to the mail's temp folder unless it is there already.</summary>
        /// <returns>The path of the file.</returns>
        public static string SaveSingleAttachmentToTemp(Microsoft.Office.Interop.Outlook.Attachment attachment, MailItem olMailItem)
        {
            var tempPath = Path.Combine(ApplicationPathController.GetAppDataLocalTempPath(), olMailItem.EntryID);
            Directory.CreateDirectory(tempPath);
            var filePath = Path.Combine(tempPath, attachment.FileName);
            if (!File.Exists(filePath))
            {
                attachment.SaveAsFile(filePath);
            }

            return filePath;
        }

        #endregion
    }
}
