using System;
using System.Collections.Generic;
using System.Globalization;
using Brirotro.TelneVia.Custom.Helpers;
using Xunit;

namespace Brirotro.Tests
{
    public class TelneViaHelpersTests
    {
        [Fact]
        public void SearchForHeaderTagReadsFoldedAndPrefixedHeaders()
        {
            const string headers = "Subject: hello\r\nX-Cryptshare-TrackingId: 20261211-ABC\r\n\tcontinued\r\nTo: a@example.com\r\n";

            Assert.Equal("20261211-ABC\r\n\tcontinued", SmtpHelper.SearchForHeaderTag("cryptshare-trackingid", headers));
            Assert.Equal("hello", SmtpHelper.SearchForHeaderTag("Subject", headers));
            Assert.Equal("", SmtpHelper.SearchForHeaderTag("Cryptshare-Missing", headers));
        }

        [Fact]
        public void SmtpAddressesAreValidatedAsTheyAreWritten()
        {
            Assert.True("john.doe@example.com".IsValidSmtpAddress());
            Assert.False("John Doe <john.doe@example.com>".IsValidSmtpAddress());
            Assert.False("no address".IsValidSmtpAddress());
        }

        [Fact]
        public void ClosestCultureFallsBackToLanguageThenEnglish()
        {
            var texts = new Dictionary<CultureInfo, string>
            {
                { CultureInfo.GetCultureInfo("de"), "Deutsch" },
                { CultureInfo.GetCultureInfo("en"), "English" }
            };

            Assert.Equal("Deutsch", texts.GetClosestMatch(CultureInfo.GetCultureInfo("de-AT")));
            Assert.Equal("English", texts.GetClosestMatch(CultureInfo.GetCultureInfo("fr-FR")));
            Assert.Equal("English", texts.GetClosestMatch(null));
            Assert.Throws<KeyNotFoundException>(() => new Dictionary<CultureInfo, string>().GetClosestMatch(null));
        }
    }
}
