using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.SettingsDialog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.EmailClassification;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Ionic.Zip;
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

        [Fact]
        public void TransferHistoryIsValidated()
        {
            var downloads = new ObservableCollection<TransferDownloadInfoObj>
            {
                new TransferDownloadInfoObj("Offer", "ENTRY-1") { AvailableToDate = DateTime.Now.AddDays(-1) },
                new TransferDownloadInfoObj("Contract", "ENTRY-2") { AvailableToDate = DateTime.Now.AddDays(5) }
            };

            ControllerSystemIOStatic.ValidateTransferHistory(null, downloads);

            Assert.True(downloads[0].DownloadExpired);
            Assert.False(downloads[1].DownloadExpired);
        }

        [Fact]
        public void ServerSettingsAreLookedUpPerAccount()
        {
            var settingsList = DynamicDataModelSettings.Instance.SettingsList;
            settingsList.Add("Jane.Doe@example.com", new SerializableDictionary<string, ServerOptionValue>(ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES));
            settingsList.Add("john@example.com", new SerializableDictionary<string, ServerOptionValue>(ConstantsModel.SERVER_SETTINGS_DEFAULT_VALUES));
            settingsList["john@example.com"]["storePasswords"].Value = "false";
            settingsList["john@example.com"]["keepIncomingAttachmentSizeMax"].Value = "250";

            IServerSettingsService serverSettings = DynamicDataModelSettings.Instance;
            Assert.True(serverSettings.GetDictValue<bool>("jane.doe@example.com", "storePasswords"));
            Assert.False(serverSettings.GetDictValue<bool>("john@example.com", "storePasswords"));
            Assert.Equal(-1, serverSettings.GetDictValue<int>("jane.doe@example.com", "keepIncomingAttachmentSizeMax"));
            Assert.Equal(250, serverSettings.GetDictValue<int>("john@example.com", "keepIncomingAttachmentSizeMax"));
            Assert.Equal("en-GB", serverSettings.GetDictValue<string>("john@example.com", "uiLanguagePreset"));
        }

        [Fact]
        public void ClassificationXmlIsReadIntoItsModelAndItsHtmlElementShips()
        {
            // what ControllerEmailClassificationStatic.LoadClassificationXml reads from beside the add-in
            var xmlPath = Path.Combine(Path.GetDirectoryName(typeof(ControllerSystemIOStatic).Assembly.Location), "CS4OutlookEmailClassifications.xml");
            PersistentDataModelEmailClassification model;
            using (var stream = File.OpenRead(xmlPath))
                model = (PersistentDataModelEmailClassification)new XmlSerializer(typeof(PersistentDataModelEmailClassification)).Deserialize(stream);

            var classifications = model.ListOfClassificationSets["https://cs.example.com"];
            Assert.Equal("internal", classifications.PreselectionId);
            Assert.Equal(new[] { "Public", "Internal" }, classifications.ClassificationSettingsList.Select(x => x.Label));
            var internalClassification = classifications.ClassificationSettingsList[1];
            Assert.Equal(true, internalClassification.EncryptedMessageForced);
            Assert.Null(internalClassification.ShowFileNames);
            Assert.Equal(7, internalClassification.RetentionPeriod);
            Assert.Equal(Cryptshare.API.PasswordMode.Generated, Assert.Single(internalClassification.PasswordModeClassificationIntermediate));

            Assert.Contains("{{CLASSIFICATION_NAME}}", ControllerSystemIOStatic.LoadHtmlElementFromFile("ClassificationNotificationElement.html"));
        }

        [Fact]
        public void TempFolderOfAMailListsItsZipContentAndIsDeleted()
        {
            var tempFolder = Path.Combine(_home, "data", "Temp", "CS4O-Temp", "ENTRY-3");
            Directory.CreateDirectory(tempFolder);
            var zipPath = Path.Combine(tempFolder, "files.zip");
            using (var zip = new ZipFile())
            {
                zip.AddDirectoryByName("docs");
                zip.AddEntry("docs/a.txt", "a");
                zip.AddEntry("b.txt", "b");
                zip.Save(zipPath);
            }

            Assert.Equal(new[] { "b.txt", "docs/a.txt" }, ControllerSystemIOStatic.GetZipContent(zipPath).OrderBy(x => x));
            ControllerSystemIOStatic.DeleteTempFolder("ENTRY-3");
            Assert.False(Directory.Exists(tempFolder));
        }
    }
}
