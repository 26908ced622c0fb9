using System;
using System.IO;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.SettingsDialog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Xunit;

namespace Brirotro.Tests
{
    public class SettingsModelsTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));

        public SettingsModelsTests()
        {
            // ApplicationData and LocalApplicationData of Mono
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
        }

        public void Dispose()
        {
            PersistentDataModelUserSettings.Instance.UserAccounts.Clear();
            DynamicDataModelSettings.Instance.SettingsList.Clear();
            if (Directory.Exists(_home))
                Directory.Delete(_home, true);
        }

        [Fact]
        public void UserSettingsWithAnAccountAreSavedAndLoadedBack()
        {
            var settings = PersistentDataModelUserSettings.Instance;
            settings.GlobalUserSettings.ProxyPort = 3128;
            settings.LastTransferSettings.PasswordOption = PasswordOptions.Own;
            settings.AvailableGuiLanguages["en-GB"] = new LangValuePair(1.5f, 1700000000);
            ControllerSettingsDialog.SaveCurrentAccountObjectToPersistentDataModel(new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = "https://cs.example.com", FirstName = "Jane", LastName = "Doe", SendOnBehalfDelegationType = DelegationType.SendAs });
            Assert.True(File.Exists(Path.Combine(_home, "config", "Brirotro", "TelneVia", "CS4OutlookUserConfig.xml")));

            settings.UserAccounts.Clear();
            settings.GlobalUserSettings.ProxyPort = null;
            settings.LastTransferSettings.PasswordOption = PasswordOptions.SendWithoutPassword;
            settings.AvailableGuiLanguages.Clear();
            ControllerSystemIOStatic.LoadSettings();
            ControllerSettingsDialog.SetCurrentAccountModel("Jane.Doe@example.com");

            Assert.Same(settings, PersistentDataModelUserSettings.Instance);
            var account = Assert.Single(settings.UserAccounts);
            Assert.NotSame(account, settings.ActiveUserAccount);
            Assert.Equal("Jane Doe", settings.ActiveUserAccount.FullName);
            Assert.Equal("https://cs.example.com", settings.ActiveUserAccount.ServerUrl);
            Assert.Equal(DelegationType.SendAs, account.SendOnBehalfDelegationType);
            Assert.Equal(3128, settings.GlobalUserSettings.ProxyPort);
            Assert.Equal(PasswordOptions.Own, settings.LastTransferSettings.PasswordOption);
            Assert.Equal(1700000000, settings.AvailableGuiLanguages["en-GB"].TimeStamp);
        }
    }
}
