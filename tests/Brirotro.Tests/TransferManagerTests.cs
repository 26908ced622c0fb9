using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.EmailTemplates.TransferRevocation;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Cryptshare.API;
using Ionic.Zip;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Xunit;
using Exception = System.Exception;

namespace Brirotro.Tests
{
    /// <summary>
    /// The download side of the transfer manager: the jobs' steps that run without PresentationFramework
    /// (registering a notification needs DynamicDataModelTransferManagerList, downloading needs the DownloadProgressItem).
    /// </summary>
    public class TransferManagerTests : IDisposable
    {
        private const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001F";
        private const string Recipient = "john.doe@example.com";
        private const string Password = "Secret-2024";

        private readonly string _home = Path.Combine(Path.GetTempPath(), "brirotro-tm-" + Guid.NewGuid().ToString("N"));
        private CryptshareTestServer _server;

        public TransferManagerTests()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", Path.Combine(_home, "store"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
        }

        public void Dispose()
        {
            _server?.Dispose();
            if (Directory.Exists(_home))
                Directory.Delete(_home, true);
        }

        [Fact]
        public void DownloadLinkOfANotificationIsReroutedToTheAddIn()
        {
            const string url = "https://cs.example.com/download?id=Ab12";
            var entryId = DeliverToInbox("cs-downloadurl: " + url, "<html><body><p><a href=\"" + url + "\">" + url + "</a></p></body></html>");

            ControllerDownloadManagerStatic.ReplaceDownloadUrlWithCustomUri(MailOf(entryId), url);

            var html = MailOf(entryId).HTMLBody;
            Assert.Contains("href=\"cryptshare:reroute:" + entryId + "\"", html);
            Assert.DoesNotContain(url, html);
        }

        [Fact]
        public void RevocationMailMarksItsReceivedTransferRevoked()
        {
            var entryId = DeliverToInbox(TransferRevocationNotification.TrackingIdHeaderKey + ": 20240102-ABCDE\r\n" +
                TransferRevocationNotification.RevocationDateTimeHeaderKey + ": 2024-01-03 10:30:00", "<p>The transfer was revoked.</p>");
            string headers = MailOf(entryId).PropertyAccessor.GetProperty(PR_TRANSPORT_MESSAGE_HEADERS);
            var downloads = new List<TransferDownloadInfoObj>
            {
                new TransferDownloadInfoObj("Offer", "ENTRY-1") { TrackingId = "20240102-ABCDE" },
                new TransferDownloadInfoObj("Contract", "ENTRY-2") { TrackingId = "20240102-FGHIJ" }
            };

            ControllerDownloadManagerStatic.MarkDownloadItemAsRevoked(SmtpHelper.SearchForHeaderTag(TransferRevocationNotification.TrackingIdHeaderKey, headers),
                SmtpHelper.SearchForHeaderTag(TransferRevocationNotification.RevocationDateTimeHeaderKey, headers), downloads);

            Assert.True(downloads[0].DownloadRevoked);
            Assert.Equal(new DateTime(2024, 1, 3, 10, 30, 0), downloads[0].RevokedDate);
            Assert.False(downloads[1].DownloadRevoked);
        }

        [Fact]
        public void DownloadedTransferNamesItsMessageWithTheTrackingIdAndAWrongPasswordIsRefused()
        {
            var transfer = UploadTransfer(false);
            transfer.DownloadUrl = transfer.RequestUrl + "&password=" + HttpUtility.UrlEncode("wrong");
            var refused = Assert.Throws<WebException>(() => new WebClient().DownloadString(transfer.DownloadUrl + "&get"));
            Assert.Equal("WrongPasswordText", ControllerDownloadManagerStatic.GetLookUpKey(((HttpWebResponse)refused.Response).StatusCode));

            transfer.DownloadUrl = transfer.RequestUrl + "&password=" + HttpUtility.UrlEncode(Password);
            transfer.FolderPath = Path.Combine(_home, "downloads") + @"\";
            Directory.CreateDirectory(transfer.FolderPath);
            transfer.DownloadedZipLocation = transfer.FolderPath + "cs-transfer.zip";
            new WebClient().DownloadFile(transfer.DownloadUrl + "&get=all", transfer.DownloadedZipLocation);
            transfer.FileNamesForImport.AddRange(new[] { "encrypted_message.eml", "offer.txt" });

            using (var zip = ZipFile.Read(transfer.DownloadedZipLocation))
            {
                ControllerDownloadManagerStatic.AddTrackingIDToZipEMLFile(transfer, zip);
                ControllerDownloadManagerStatic.CheckFileNamesAndPathsToLongForZip(transfer, zip);
                zip.ExtractAll(transfer.FolderPath, ExtractExistingFileAction.OverwriteSilently);
            }
            var pathList = new List<string>();
            var emlName = ControllerDownloadManagerStatic.GetTransferEMLFileName(transfer, ref pathList);

            Assert.Equal("encrypted_message - " + transfer.TrackingId + ".eml", emlName);
            Assert.Equal(new[] { transfer.FolderPath + emlName, transfer.FolderPath + "offer.txt" }, pathList);
            Assert.All(pathList, path => Assert.True(File.Exists(path)));
        }

        [Fact]
        public void QuickTransferIsDownloadedWithoutPasswordOnceTheConnectionIsEstablished()
        {
            var transfer = UploadTransfer(true);
            var client = transfer.GetClient();

            Assert.Equal(QuickConnectionState.Unconfirmed, ControllerServerIOStatic.RequestRecipientQuickState(client, transfer.TransferMetaId).QuickConnectionState);
            Assert.False(ControllerDownloadManagerStatic.TransferIsQuickAccessible(new Uri(transfer.RequestUrl), client.VerificationToken).Result);

            // the first download is made with the password and establishes the QUICK connection
            new WebClient().DownloadData(transfer.RequestUrl + "&password=" + HttpUtility.UrlEncode(Password) + "&get=all");

            var quickState = ControllerServerIOStatic.RequestRecipientQuickState(client, transfer.TransferMetaId);
            Assert.Equal(QuickConnectionState.Established, quickState.QuickConnectionState);
            Assert.True(quickState.QuickConnectionMatching);
            Assert.True(ControllerDownloadManagerStatic.TransferIsQuickAccessible(new Uri(transfer.RequestUrl), client.VerificationToken).Result);
        }

        /// <summary>
        /// A notification in the stand-in's Inbox, imported as Redemption imports a message file; its EntryID.
        /// </summary>
        private string DeliverToInbox(string headers, string html)
        {
            var eml = Path.Combine(_home, Guid.NewGuid().ToString("N") + ".eml");
            Directory.CreateDirectory(_home);
            File.WriteAllText(eml,
                "From: \"Cryptshare\" <noreply@cs.example.com>\r\n" +
                "To: " + Recipient + "\r\n" +
                "Subject: Files for you\r\n" +
                "Date: Tue, 02 Jan 2024 10:00:00 +0100\r\n" +
                headers + "\r\n" +
                "MIME-Version: 1.0\r\n" +
                "Content-Type: text/html; charset=utf-8\r\n\r\n" +
                html + "\r\n");
            var received = new RDOSession().GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Items.Add("IPM.Note");
            received.Import(eml);
            received.Save();
            return received.EntryID;
        }

        private static MailItem MailOf(string entryId)
        {
            return (MailItem)new Application().Session.GetItemFromID(entryId);
        }

        /// <summary>
        /// A transfer of a confidential message and a file to <see cref="Recipient"/>, uploaded to the server stand-in
        /// (started here) as the Cryptshare client does; the download as 006 registers it from the notification.
        /// </summary>
        private TransferDownloadInfoObj UploadTransfer(bool quick)
        {
            var serverUrl = StartServer();
            var files = Path.Combine(_home, "upload");
            Directory.CreateDirectory(files);
            File.WriteAllText(Path.Combine(files, "encrypted_message.eml"), "Subject: Confidential\r\n\r\nThe offer is attached.\r\n");
            File.WriteAllText(Path.Combine(files, "offer.txt"), "Offer 2024");

            var sender = new Client("jane.doe@example.com", new CryptshareConnection(new WebServiceUri(serverUrl), "test", "client.outlook", "5.0.0", 21), Path.Combine(_home, "sender"));
            var transfer = new Transfer
            {
                Recipients = { new Cryptshare.API.Recipient(Recipient, quick) },
                Files = { Path.Combine(files, "encrypted_message.eml"), Path.Combine(files, "offer.txt") },
                ExpirationDate = DateTime.Now.AddDays(7),
                Subject = "Files for you",
                PasswordMode = PasswordMode.Manual,
                Password = Password
            };
            IDictionary<string, string> urls = null;
            string trackingId = null;
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                sender.BeginTransfer(transfer, null, (urlMappings, smtpMappings, generatedPassword, transferError, id) => { urls = urlMappings; trackingId = id; done.Set(); },
                    ex => { failure = ex; done.Set(); }, () => done.Set(), 50, null);
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            Assert.Null(failure);

            var link = urls.Single();
            return new TransferDownloadInfoObj("Files for you", "ENTRY-1")
            {
                RequestUrl = link.Value + "&product=client.outlook",
                TransferMetaId = link.Key,
                TrackingId = trackingId,
                RecipientAccount = Recipient,
                IsQuickTransfer = quick,
                PasswordBased = true
            };
        }

        private string StartServer()
        {
            _server = new CryptshareTestServer(Path.Combine(_home, "server"));
            return _server.Url;
        }
    }
}
