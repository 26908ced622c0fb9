using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brirotro.TelneVia;
using Brirotro.TelneVia.Controllers;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.SettingsDialog;
using Brirotro.TelneVia.Controllers.SettingsWizard;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Ionic.Zip;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Brirotro.Tests
{
    /// <summary>Settings dialog, configuration wizard, support mail, log level and UI language of 006.</summary>
    public class SettingsInfrastructureTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));
        private readonly string _appData;
        private readonly LoggingConfiguration _previousLogging = LogManager.Configuration;
        private CryptshareTestServer _server;

        public SettingsInfrastructureTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", Path.Combine(_home, "store"));
            _appData = Path.Combine(_home, "config", "Brirotro", "TelneVia");
            Directory.CreateDirectory(_appData);
            PersistentDataModelUserSettings.Instance.ClientStoreLocation = _appData;
            var logging = new LoggingConfiguration();
            logging.AddRuleForAllLevels(new NullTarget("null"));
            LogManager.Configuration = logging;
        }

        public void Dispose()
        {
            _server?.Dispose();
            LogManager.Configuration = _previousLogging;
            PersistentDataModelUserSettings.Instance.UserAccounts.Clear();
            PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.Clear();
            DynamicDataModelSettings.Instance.SettingsList.Clear();
            if (Directory.Exists(_home))
                Directory.Delete(_home, true);
        }

        [Fact]
        public void ServerSettingsOfAnAccountAreLoadedAndApplied()
        {
            var account = new AccountSettingsObj { EMailAddress = "Jane.Doe@example.com", ServerUrl = StartServer(@"{ ""clientSettings"": {
                ""showTermsOfUse"": { ""value"": ""true"", ""restriction"": ""Enforced"", ""type"": ""Boolean"" },
                ""storePasswords"": { ""value"": ""false"", ""restriction"": ""Forbidden"", ""type"": ""Boolean"" },
                ""keepIncomingAttachmentSizeMax"": { ""value"": ""250"", ""restriction"": ""None"", ""type"": ""Integer"" },
                ""logLevel"": { ""value"": ""2"", ""restriction"": ""Enforced"", ""type"": ""Integer"" } } }") };
            PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.Add(new AccountListObj(account.EMailAddress));
            ControllerSettingsStatic.GenerateDefaultSettingsForEachMailAccount();

            ControllerSettingsStatic.ProcessSettings(account);
            ControllerSettingsStatic.ProcessBindObjectForSettingsView("jane.doe@example.com");
            ControllerSettingsStatic.CheckIfLoggingWasActivatedInSomeAccounts();

            var shown = DynamicDataModelSettings.Instance.SettingsBindObj;
            Assert.True(shown.ShowTermsOfUse && shown.ShowTermsOfUseIsVisible && !shown.ShowTermsOfUseIsEnabled);
            Assert.False(shown.StorePasswordsIsVisible || shown.StorePasswordsIsEnabled);
            Assert.True(shown.KeepIncomingAttachmentSizeMaxBool && shown.KeepIncomingAttachmentSizeMaxIsEnabled);
            Assert.Equal(250, shown.KeepIncomingAttachmentSizeMax);
            Assert.True(shown.LogLevelBool && !shown.LogLevelIsEnabled);
            Assert.Equal(2, DynamicDataModelSettings.Instance.GlobLogLevel);
            var rule = LogManager.Configuration.LoggingRules.First();
            Assert.True(rule.IsLoggingEnabledForLevel(LogLevel.Debug) && !rule.IsLoggingEnabledForLevel(LogLevel.Trace));

            // an editable value set on the client is no initial value any more: the next load keeps it
            DynamicDataModelSettings.Instance.SettingsList["jane.doe@example.com"]["keepIncomingAttachmentSizeMax"].Value = "100";
            ControllerSettingsStatic.ProcessSettings(account);
            Assert.Equal(100, DynamicDataModelSettings.Instance.GetDictValue<int>("Jane.Doe@example.com", "keepIncomingAttachmentSizeMax"));
            Assert.False(DynamicDataModelSettings.Instance.GetDictValue<bool>("Jane.Doe@example.com", "storePasswords"));
        }

        [Fact]
        public void ServerSettingsStayAtTheDefaultsWhenTheServerDoesNotAnswer()
        {
            PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.Add(new AccountListObj("jane.doe@example.com"));
            ControllerSettingsStatic.GenerateDefaultSettingsForEachMailAccount();

            ControllerSettingsStatic.ProcessSettings(new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = "http://127.0.0.1:1/" });

            var storePasswords = DynamicDataModelSettings.Instance.SettingsList["jane.doe@example.com"]["storePasswords"];
            Assert.True(storePasswords.IsInitialValue);
            Assert.Equal("true", storePasswords.Value);
        }

        [Fact]
        public void SavedLogLevelCheckBoxSwitchesLoggingOnAndOff()
        {
            PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.Add(new AccountListObj("john@example.com"));
            ControllerSettingsStatic.GenerateDefaultSettingsForEachMailAccount();
            ControllerSettingsStatic.ProcessBindObjectForSettingsView("john@example.com");
            Assert.False(DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelBool);

            DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelBool = true;
            ControllerSettingsStatic.SaveBindObject("John@example.com");
            Assert.Equal(1, DynamicDataModelSettings.Instance.GetDictValue<int>("john@example.com", "logLevel"));
            Assert.True(LogManager.Configuration.LoggingRules.First().IsLoggingEnabledForLevel(LogLevel.Trace));
            Assert.True(LogManager.Configuration.LoggingRules.First().IsLoggingEnabledForLevel(LogLevel.Fatal));

            DynamicDataModelSettings.Instance.SettingsBindObj.LogLevelBool = false;
            ControllerSettingsStatic.SaveBindObject("john@example.com");
            Assert.Equal(0, DynamicDataModelSettings.Instance.GlobLogLevel);
            Assert.False(LogManager.Configuration.LoggingRules.First().IsLoggingEnabledForLevel(LogLevel.Error));
        }

        [Fact]
        public void WizardStoresTheAccountInTheUserSettings()
        {
            ControllerSettingsWizard.WriteSettingsToPersitentModel("Jane.Doe@example.com", "https://old.example.com", "Jane", "Doe", "+49 30 1", "jane.doe@example.com");
            ControllerSettingsWizard.WriteSettingsToPersitentModel("jane.doe@example.com", "https://cs.example.com", "Jane", "Doe", "+49 30 2", "jane.doe@example.com");

            PersistentDataModelUserSettings.Instance.UserAccounts.Clear();
            ControllerSystemIOStatic.LoadSettings();

            var account = Assert.Single(PersistentDataModelUserSettings.Instance.UserAccounts);
            Assert.Equal("https://cs.example.com", account.ServerUrl);
            Assert.Equal("Jane Doe", account.FullName);
            Assert.Equal("+49 30 2", account.SenderPhone);
            Assert.Equal("jane.doe@example.com", account.ResponsibleOutlookAccountSMTP);
        }

        [Fact]
        public void SupportZipHoldsTheLogsAndConfigs()
        {
            foreach (var name in new[] { "CS4OutlookTrace.log", "CS4OutlookError.log", "CS4OutlookUserConfig.xml", "notes.txt" })
                File.WriteAllText(Path.Combine(_appData, name), name);

            var files = Invoke<object>("GatherSupportFiles");
            var zipPath = Invoke<string>("BuildSupportPackageZip", files);

            using (var zip = ZipFile.Read(zipPath))
            {
                var names = zip.EntryFileNames.Select(Path.GetFileName).ToList();
                Assert.Contains("CS4OutlookTrace.log", names);
                Assert.Contains("CS4OutlookError.log", names);
                Assert.Contains("CS4OutlookUserConfig.xml", names);
                Assert.Contains("CS4OutlookEmailClassifications.xml", names); // beside the add-in
                Assert.DoesNotContain("notes.txt", names);
            }
        }

        [Fact]
        public void UiLanguageIsChosenFromOutlooksLanguageId()
        {
            // the language files of the add-in in the user's folder: English and German
            var languages = Directory.CreateDirectory(Path.Combine(_appData, "languages")).FullName;
            var english = Path.Combine(Path.GetDirectoryName(typeof(LanguageController).Assembly.Location), "languages", "en-GB.xml");
            File.Copy(english, Path.Combine(languages, "en-GB.xml"));
            File.Copy(english, Path.Combine(languages, "de-DE.xml"));
            new AddinModule().OnConnection(new Microsoft.Office.Interop.Outlook.Application());
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Assert.Equal("en-GB", LanguageAt("en-US"));
                Assert.Equal("de-DE", LanguageAt("de-AT"));
                Assert.Equal("en-GB", LanguageAt("fr-FR")); // no French language file
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        // The Outlook stand-in answers the language id of the user's UI culture.
        private static string LanguageAt(string uiCulture)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
            return LanguageController.GetSupportedUILanguage();
        }

        private static T Invoke<T>(string method, params object[] args)
        {
            return (T)typeof(ControllerSupportData).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        private string StartServer(string settingsJson)
        {
            _server = new CryptshareTestServer(Path.Combine(_home, "server"), settingsJson);
            return _server.Url + "/";
        }
    }
}
