using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.EmailTemplates.TransferRevocation;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Ionic.Zip;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Xunit;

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

        private readonly string _home = Path.Combine(Path.GetTempPath(), "brirotro-tm-" + Guid.NewGuid().ToString("N"));

        public TransferManagerTests()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", Path.Combine(_home, "store"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
        }

        public void Dispose()
        {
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
        public void ExpiryOfANotificationAsEmailFactoryWritesItMarksItsDownloadExpired()
        {
            var written = new DateTime(2024, 1, 3, 10, 30, 0);
            var entryId = DeliverToInbox($"cs-expirationdate: {written:r}", "<p>Files for you</p>");
            var download = new TransferDownloadInfoObj("Files for you", entryId)
            {
                AvailableToDate = TimeHelper.ConvertRFC822ToDateTime(RedemptionHelper.SearchForHeaderTag("cs-expirationdate", null, MailOf(entryId)))
            };

            ControllerSystemIOStatic.ValidateTransferHistory(null, new ObservableCollection<TransferDownloadInfoObj> { download });

            Assert.Equal(DateTime.SpecifyKind(written, DateTimeKind.Utc).ToLocalTime(), download.AvailableToDate);
            Assert.True(download.DownloadExpired);
        }

        [Fact]
        public void ReloadedHistoryHoldsNoRunningDownload()
        {
            // the history's own writer and reader; its list type holds the uploads, which need WPF, so a download is written alone
            var path = Path.Combine(ApplicationPathController.GetAppDataFolder(), "CS4OutlookTransferHistory.xml");
            var io = typeof(ControllerSystemIOStatic);
            io.GetMethod("WriteXml", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { path, new TransferDownloadInfoObj("Offer", "ENTRY-1") { InProgress = true } });
            var loaded = (TransferDownloadInfoObj)io.GetMethod("ReadXml", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(typeof(TransferDownloadInfoObj)).Invoke(null, new object[] { path });

            Assert.Equal("ENTRY-1", loaded.ReceivedMessageEntryID);
            Assert.False(loaded.InProgress);
        }

        [Fact]
        public void DownloadedZipNamesItsMessageWithTheTrackingId()
        {
            var transfer = new TransferDownloadInfoObj("Files for you", "ENTRY-1") { TrackingId = "20240102-ABCDE", FolderPath = Path.Combine(_home, "downloads") + @"\" };
            transfer.FileNamesForImport.AddRange(new[] { "encrypted_message.eml", "offer.txt" });
            transfer.DownloadedZipLocation = transfer.FolderPath + "cs-transfer.zip";
            Directory.CreateDirectory(transfer.FolderPath);
            using (var zip = new ZipFile())
            {
                zip.AddEntry("encrypted_message.eml", "Subject: Confidential\r\n\r\nThe offer is attached.\r\n");
                zip.AddEntry("offer.txt", "Offer 2024");
                zip.Save(transfer.DownloadedZipLocation);
            }

            // the unzip step of the download job (UnzipDownload) and the message file it imports (DownloadFinishedCallback)
            using (var zip = ZipFile.Read(transfer.DownloadedZipLocation))
            {
                ControllerDownloadManagerStatic.AddTrackingIDToZipEMLFile(transfer, zip);
                zip.ExtractAll(transfer.FolderPath, ExtractExistingFileAction.OverwriteSilently);
            }
            var pathList = new List<string>();
            var emlName = ControllerDownloadManagerStatic.GetTransferEMLFileName(transfer, ref pathList);

            Assert.Equal("encrypted_message - 20240102-ABCDE.eml", emlName);
            Assert.Equal(new[] { transfer.FolderPath + emlName, transfer.FolderPath + "offer.txt" }, pathList);
            Assert.All(pathList, path => Assert.True(File.Exists(path)));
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
    }
}
