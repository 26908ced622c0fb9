using System;
using System.IO;
using Brirotro.TelneVia.Custom.Helpers;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using Xunit;

namespace Brirotro.Tests
{
    public class OutlookStandInJobsTests
    {
        private const string PR_TRANSPORT_MESSAGE_HEADERS = "http://schemas.microsoft.com/mapi/proptag/0x007D001F";

        [Fact]
        public void CryptshareHeadersOfAReceivedNotificationAreReadFromTheStore()
        {
            var store = Path.Combine(Path.GetTempPath(), "brirotro-store-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", store);
            var eml = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
            File.WriteAllText(eml,
                "From: \"Cryptshare\" <noreply@cs.example.com>\r\n" +
                "To: john.doe@example.com\r\n" +
                "Subject: Files for you\r\n" +
                "Date: Tue, 02 Jan 2024 10:00:00 +0100\r\n" +
                "X-cs-downloadurl: https://cs.example.com/download?id=Ab12\r\n" +
                "cs-transfersize: 2048\r\n" +
                "MIME-Version: 1.0\r\n" +
                "Content-Type: text/plain; charset=utf-8\r\n\r\n" +
                "Your files are ready.\r\n");

            // The notification arrives in the Inbox (imported as Redemption imports a message file).
            var received = new RDOSession().GetDefaultFolder(rdoDefaultFolders.olFolderInbox).Items.Add("IPM.Note");
            received.Import(eml);
            received.Save();

            // 006 reads the transport headers of the Outlook item and looks for its headers in them.
            var mail = (MailItem)new Application().Session.GetItemFromID(received.EntryID);
            string headers = mail.PropertyAccessor.GetProperty(PR_TRANSPORT_MESSAGE_HEADERS);

            Assert.Equal("https://cs.example.com/download?id=Ab12", SmtpHelper.SearchForHeaderTag("cs-downloadurl", headers));
            Assert.Equal("2048", SmtpHelper.SearchForHeaderTag("cs-transfersize", headers));
            Assert.Equal("", SmtpHelper.SearchForHeaderTag("cs-expirationdate", headers));
            Assert.Equal("Files for you", mail.Subject);
            Assert.Equal("noreply@cs.example.com", mail.SenderEmailAddress);
        }
    }
}
