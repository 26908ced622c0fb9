using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Cryptshare.API;
using Xunit;

namespace Brirotro.Tests
{
    /// <summary>006's server I/O against the Cryptshare server stand-in.</summary>
    public class ServerIOTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));
        private readonly CryptshareTestServer _server;
        private readonly AccountSettingsObj _account;

        public ServerIOTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
            PersistentDataModelUserSettings.Instance.ClientStoreLocation = Path.Combine(_home, "clientstore");
            _server = new CryptshareTestServer(Path.Combine(_home, "server"));
            _account = new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = _server.Url };
        }

        public void Dispose()
        {
            _server.Dispose();
            PersistentDataModelUserSettings.Instance.UserAccounts.Clear();
            PersistentDataModelUserSettings.Instance.AvailableGuiLanguages.Clear();
        }

        [Fact]
        public void CompatibilityIsAskedOfTheServerAndUnknownWithoutOne()
        {
            Assert.True(ControllerServerIOStatic.CheckServerCompatibility(_server.Url));
            Assert.Null(ControllerServerIOStatic.CheckServerCompatibility("http://localhost:1"));
        }

        [Fact]
        public void TheServerRefusesTheProductLicence()
        {
            // the first check of Send with Cryptshare (ControllerMailInspector.ValidateServerStatus): it ends the job
            var licenseInfo = ControllerServerIOStatic.ValidateServerLicense(ControllerServerIOStatic.GenerateClient(_account));

            Assert.False(licenseInfo.ProductLicenseValid);
        }

        [Fact]
        public void LanguagePacksOfTheServerAreNotedAndTheUsedOnesFetched()
        {
            PersistentDataModelUserSettings.Instance.UserAccounts.Add(_account);
            PersistentDataModelUserSettings.Instance.AvailableGuiLanguages["de-DE"] = new LangValuePair(0, 0);
            Directory.CreateDirectory(Path.Combine(_home, "config", "Brirotro", "TelneVia", "languages"));

            ControllerServerIOStatic.GetLanguagePacksFromServerSync();

            Assert.Equal(new[] { "de-DE", "en-GB" }, _account.ServerLanguagePacks.OrderBy(l => l));
            Assert.True(File.Exists(Path.Combine(_home, "config", "Brirotro", "TelneVia", "languages", "de-DE.xml")));
        }

        [Fact]
        public void LanguagePacksOfAllAccountsStayAvailable()
        {
            using (var other = new CryptshareTestServer(Path.Combine(_home, "server2"), @"{ ""Languages"": [ ""en-GB"", ""fr-FR"" ] }"))
            {
                PersistentDataModelUserSettings.Instance.UserAccounts.Add(_account);
                PersistentDataModelUserSettings.Instance.UserAccounts.Add(new AccountSettingsObj { EMailAddress = "john.doe@example.com", ServerUrl = other.Url });
                Directory.CreateDirectory(Path.Combine(_home, "config", "Brirotro", "TelneVia", "languages"));

                ControllerServerIOStatic.GetLanguagePacksFromServerSync();

                Assert.Equal(new[] { "de-DE", "en-GB", "fr-FR" }, PersistentDataModelUserSettings.Instance.AvailableGuiLanguages.Keys.OrderBy(l => l));
            }
        }

        [Fact]
        public void NotificationTemplateIsFilledPerRecipientSet()
        {
            var replacements = new Dictionary<ICollection<string>, ICollection<TemplateReplacement>>
            {
                { new List<string> { "john@example.com" }, new List<TemplateReplacement> { new TemplateReplacement("subject", "Offer"), new TemplateReplacement("linkref", "http://localhost/download?id=1") } },
                { new List<string> { "mary@example.com" }, new List<TemplateReplacement> { new TemplateReplacement("subject", "Offer"), new TemplateReplacement("linkref", "http://localhost/download?id=2") } }
            };

            var templates = ControllerServerIOStatic.GetMailTemplateFromServer(ControllerServerIOStatic.GenerateClient(_account), "recipient", EmailFormat.HTML, "en-GB", replacements);

            Assert.Equal(2, templates.Count);
            var john = templates.Single(t => t.Key.Contains("john@example.com")).Value;
            Assert.Contains("Subject: Offer", john);
            Assert.Contains("download?id=1", john);
            Assert.DoesNotContain("download?id=2", john);
        }
    }
}
