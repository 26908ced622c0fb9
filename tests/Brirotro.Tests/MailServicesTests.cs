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
    // these tests cover the RedemptionHelper parts their callers use, and EmailDataHelper and EmailFactory parts without it.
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

        private const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;

        /// <summary>
        /// Calls a method of 006's internal mail classes. Mono refuses Marshal.ReleaseComObject on the stand-in's
        /// objects, which ends the calls that release them when their work is done.
        /// </summary>
        private static object CallMailClass(string type, string method, params object[] args)
        {
            try
            {
                return typeof(AddinModule).Assembly.GetType("Brirotro.TelneVia.Custom.Main." + type).GetMethod(method, Static).Invoke(null, args);
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException is ArgumentException && e.InnerException.StackTrace.Contains("ReleaseComObject"))
            {
                return null;
            }
        }

        /// <summary>The item events that the add-in's start-up makes.</summary>
        private OutlookItemEvents NewItemEvents() =>
            ((AddinModuleEvents)Activator.CreateInstance(typeof(AddinModuleEvents), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { _addin }, null)).OutlookItemEvents;

        private MailItem NewMail(string htmlBody)
        {
            var mail = (MailItem)_addin.OutlookApp.CreateItem(OlItemType.olMailItem);
            mail.HTMLBody = htmlBody;
            mail.Save();
            return mail;
        }

        [Fact]
        public void CategoryIsAddedToTheOtherCategoriesOfAMail()
        {
            var mail = NewMail("<p>Offer</p>");
            mail.Categories = "Private";

            CallMailClass("EmailDataHelper", "SetCategory", "Confidential", 3, mail);

            Assert.Equal("Private, Confidential", mail.Categories);
        }

        [Fact]
        public void SignatureMarksAreTakenFromTheMessageAndTheLinksAfterThemKept()
        {
            const string links = "<p><a href=\"https://a.example.com\">A</a> <a href=\"https://b.example.com\">B</a></p>";
            var body = "<html><body><p>Hello</p><a name=\"_MailAutoSig\"><b>John</b></a>" + links + "</body></html>";

            Assert.Equal("<p>Hello</p><b>John</b>" + links, CallMailClass("EmailDataHelper", "ExtractBodyContent", body, 2));
        }

        [Fact]
        public void ImageOfTheBodyShowsItsEmbeddedCopy()
        {
            NewItemEvents();
            var mail = (MailItem)_addin.OutlookApp.CreateItem(OlItemType.olMailItem);
            mail.Attachments.Add(NewFile("logo.png", "png"), null, null, null);
            mail.HTMLBody = "<p><img src=\"cid:logo.png\"></p>";
            mail.Save();

            CallMailClass("EmailDataHelper", "EmbeddLinkedAttachments", mail);

            var saved = (MailItem)_session.GetItemFromID(mail.EntryID);
            var contentId = saved.Attachments[2].PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E");
            Assert.Equal("<p><img src=\"cid:" + contentId + "\"></p>", saved.HTMLBody);
        }
    }
}
