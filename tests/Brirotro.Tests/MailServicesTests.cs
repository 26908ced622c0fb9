using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Brirotro.TelneVia;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.EmailTemplates.TransferRevocation;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Xunit;

namespace Brirotro.Tests
{
    // 006's mail services over the Outlook and Redemption stand-ins. EmailFactory and
    // ConfidentialMessageHelper.CreateConfidentialMessage take a TransferUploadInfoObj, which Mono cannot load (WPF):
    // these tests cover the RedemptionHelper parts their callers use.
    public class MailServicesTests : IDisposable
    {
        private const string Account = "john.doe@example.com";
        private readonly string _home = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));
        private readonly AddinModule _addin = new AddinModule();
        private readonly NameSpace _session;

        public MailServicesTests()
        {
            var store = Path.Combine(_home, "store");
            Directory.CreateDirectory(store);
            File.WriteAllText(Path.Combine(store, "Account.xml"), $"<Account><SmtpAddress>{Account}</SmtpAddress><DisplayName>John Doe</DisplayName></Account>");
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", store);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
            _addin.OnConnection(new Application());
            _session = _addin.OutlookApp.Session;
        }

        public void Dispose()
        {
            Directory.Delete(_home, true);
        }

        private string NewFile(string name, string text)
        {
            var path = Path.Combine(_home, name);
            File.WriteAllText(path, text);
            return path;
        }

        private string InboxStoreId => _session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).StoreID;

        [Fact]
        public void CryptshareHeadersOfAReceivedNotificationAreFoundAndTheScansFindIt()
        {
            var eml = NewFile("notification.eml",
                "From: \"Cryptshare\" <noreply@cs.example.com>\r\nTo: " + Account + "\r\nSubject: Files for you\r\n" +
                "Date: Tue, 02 Jan 2024 10:00:00 +0100\r\nX-cs-downloadurl: https://cs.example.com/download?id=Ab12\r\n" +
                "X-cs-transfersize: 2048\r\ncs-trackingid: 20240102-ABC\r\nContent-Type: text/plain\r\n\r\nYour files are ready.\r\n");

            var entryId = RedemptionHelper.ImportEmlToInbox(eml, Account, InboxStoreId, null);
            var mail = (MailItem)_session.GetItemFromID(entryId);

            Assert.Equal("https://cs.example.com/download?id=Ab12", RedemptionHelper.SearchForHeaderTag("cs-downloadurl", null, mail));
            Assert.Equal("2048", RedemptionHelper.SearchForHeaderTag("cs-transfersize", null, mail));
            Assert.Equal("20240102-ABC", RedemptionHelper.SearchForHeaderTag(TransferRevocationNotification.TrackingIdHeaderKey, null, mail));
            Assert.Equal("", RedemptionHelper.SearchForHeaderTag(TransferRevocationNotification.RevocationDateTimeHeaderKey, null, mail));
            Assert.Equal(Account, RedemptionHelper.SearchForHeaderTag("to", null, mail));
            Assert.Equal(Account, RedemptionHelper.GetSmtpAddressFromStoreId(mail.Parent.StoreID));

            // the catch-up scan since the last shutdown, and the search of the download manager
            var inbox = RedemptionHelper.GetDefaultFolderFromSmtpAddress(Account, rdoDefaultFolders.olFolderInbox);
            Assert.Equal(new[] { entryId }, RedemptionHelper.GetAllEntryIdsTillDateSync(inbox, new DateTime(2024, 1, 1)));
            Assert.Empty(RedemptionHelper.GetAllEntryIdsTillDateSync(inbox, new DateTime(2024, 1, 3)));
            Assert.Contains(entryId, RedemptionHelper.GetAllEmailEntryIdsTillDateRecursively(DateTime.MinValue, new List<string> { Account }, new DoWorkEventArgs(null), new BackgroundWorker()));
        }

        [Fact]
        public void ConfidentialMessageIsSavedAsEmlAndImportedBackIntoTheInbox()
        {
            var draft = (MailItem)_addin.OutlookApp.CreateItem(OlItemType.olMailItem);
            draft.Subject = "Contract";
            draft.HTMLBody = "<p>Confidential terms</p>";
            draft.Recipients.Add("jane@example.com");
            draft.Attachments.Add(NewFile("terms.txt", "terms"), null, null, null);
            draft.Save();

            var eml = RedemptionHelper.SaveEmlToTemp(RedemptionHelper.GetRDOmailFromOutlookMail(draft, null), new TransferSettingsObj());
            RedemptionHelper.DeleteMailItem(draft.EntryID);

            Assert.True(ConfidentialMessageHelper.IsConfidentialMessage(Path.GetFileName(eml)));
            Assert.StartsWith(Path.Combine(_home, "data"), Path.GetFullPath(eml));
            Assert.Empty(Directory.GetFiles(Path.Combine(_home, "store", "Drafts")));

            // the recipient's download imports it with the other files of the transfer, in place of an earlier import
            var firstId = RedemptionHelper.ImportEmlToInbox(eml, Account, InboxStoreId, null);
            var entryId = RedemptionHelper.ImportEmlToInbox(eml, Account, InboxStoreId, firstId, new List<string> { NewFile("offer.pdf", "offer") });
            var imported = (MailItem)_session.GetItemFromID(entryId);

            Assert.Equal("Contract", imported.Subject);
            Assert.Contains("Confidential terms", imported.HTMLBody);
            Assert.Equal(new[] { "terms.txt", "offer.pdf" }, imported.Attachments.Cast<Attachment>().Select(a => a.FileName));
            Assert.Equal(new[] { entryId + ".xml" }, Directory.GetFiles(Path.Combine(_home, "store", "Inbox"), "*.xml").Select(Path.GetFileName));

            RedemptionHelper.MoveMailItemToPaperBin(entryId);
            Assert.True(File.Exists(Path.Combine(_home, "store", "Deleted Items", entryId + ".xml")));
        }
    }
}
