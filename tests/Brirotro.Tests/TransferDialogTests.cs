using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.PasswordInput;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SMS.dataobjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brirotro.Tests
{
    /// <summary>
    /// The parts of the transfer dialog, the password, the SMS numbers and QUICK recovery that run without WPF.
    /// </summary>
    public class TransferDialogTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));
        private CryptshareTestServer _server;
        private string _serverUrl;

        public TransferDialogTests()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", Path.Combine(_home, "store"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
            PersistentDataModelUserSettings.Instance.ClientStoreLocation = Path.Combine(_home, "client1");
        }

        public void Dispose()
        {
            _server?.Dispose();
            PersistentDataModelUserSettings.Instance.LastTransferSettings.PasswordOption = PasswordOptions.Generated;
            if (Directory.Exists(_home))
                Directory.Delete(_home, true);
        }

        private void StartServer()
        {
            _server = new CryptshareTestServer(Path.Combine(_home, "server"));
            _serverUrl = _server.Url;
        }

        [Fact]
        public void NextNumberProposedIsTheFirstNotChosenYetRegardlessOfItsFormatting()
        {
            var numbers = new List<string> { "+49 (0) 30 1234", "0170/555 66", "0171-777" };

            // the chosen numbers as UpdateSelectedTelephoneNumber keeps them: digits and plus only
            Assert.Equal(1, ControllerViewNumberSelection.SmartNumberSelection(numbers, new List<string> { "+490301234" }));
            Assert.Equal(2, ControllerViewNumberSelection.SmartNumberSelection(numbers, new List<string> { "017055566", "+490301234" }));
            // all chosen: no number of the list is proposed
            Assert.True(ControllerViewNumberSelection.SmartNumberSelection(numbers, new List<string> { "+490301234", "017055566", "0171777" }) >= numbers.Count);
            Assert.Equal("+49 30-1234", ControllerViewNumberSelection.EscapeForbiddenCharactersInNumber("Tel +49 30-1234").Trim());
        }

        [Fact]
        public void ChosenPasswordModeIsKeptForTheTransfer()
        {
            var lastSettings = PersistentDataModelUserSettings.Instance.LastTransferSettings;

            ControllerPasswordInputStatic.SetSelectionForLastSelectedUserSettings("rbNoPw");
            Assert.Equal(PasswordOptions.SendWithoutPassword, lastSettings.PasswordOption);
            ControllerPasswordInputStatic.SetSelectionForLastSelectedUserSettings("rbOwnPw");
            Assert.Equal(PasswordOptions.Own, lastSettings.PasswordOption);
            ControllerPasswordInputStatic.SetSelectionForLastSelectedUserSettings("rbGenPw");
            Assert.Equal(PasswordOptions.Generated, lastSettings.PasswordOption);
            ControllerPasswordInputStatic.SetSelectionForLastSelectedUserSettings("unknown");
            Assert.Equal(PasswordOptions.Generated, lastSettings.PasswordOption);
        }

        [Fact]
        public void UnverifiedClientIsRefusedAWrongCodeAndVerifiedWithTheMailedOne()
        {
            // the steps of CryptshareInspectorSequenceObj for the sender of Send with Cryptshare (its pane needs WPF)
            StartServer();
            var client = ControllerServerIOStatic.GenerateClient(new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = _serverUrl });
            Assert.False(ControllerServerIOStatic.GetVerificationState(client).Verified);
            Assert.Throws<Cryptshare.API.CryptshareServerException>(() => ControllerServerIOStatic.EnableVerificationForQuick(client));

            client.RequestSenderVerification();
            Assert.Throws<Cryptshare.API.CryptshareServerException>(() => client.ConfirmSenderVerification("WRONG"));
            Assert.False(ControllerServerIOStatic.GetVerificationState(client).Verified);
            client.ConfirmSenderVerification(MailedVerificationCode());
            Assert.True(ControllerServerIOStatic.GetVerificationState(client).Verified);
        }

        [Fact]
        public void RecoveryCodeOfAQuickClientRecoversAnotherClientOfTheUser()
        {
            StartServer();
            var account = new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = _serverUrl };
            var viewModel = new WindowQuickRecoveryGenerateViewModel(new ObservableCollection<AccountSettingsObj> { account });

            viewModel.CheckIfClientIsRecoverable(null);
            Assert.False(viewModel.UserIsAbleToCreateRecoveryCode);

            var client = ControllerServerIOStatic.GenerateClient(account);
            client.RequestSenderVerification();
            client.ConfirmSenderVerification(MailedVerificationCode());
            ControllerServerIOStatic.EnableVerificationForQuick(client);
            viewModel.CheckIfClientIsRecoverable(null);
            Assert.True(viewModel.UserIsAbleToCreateRecoveryCode);
            viewModel.RequestAndShowRecoveryCode(null);
            Assert.False(string.IsNullOrEmpty(viewModel.RecoveryCode));

            // another client of the user: QUICK needs the recovery code there, of the length the server gives the recovery dialog
            PersistentDataModelUserSettings.Instance.ClientStoreLocation = Path.Combine(_home, "client2");
            viewModel.CheckIfClientIsRecoverable(null);
            Assert.False(viewModel.UserIsAbleToCreateRecoveryCode);
            var verification = ControllerServerIOStatic.GetVerificationState(ControllerServerIOStatic.GenerateClient(account));
            var recoveryInformation = new QuickRecoveryInformation(verification.ClientInformation, verification.AdminContactDetails, verification.RecoveryCodeLength);
            Assert.Equal(viewModel.RecoveryCode.Length, recoveryInformation.RecoveryCodeLength);
            Assert.Single(recoveryInformation.QuickEnabledClients);
            Assert.Contains("administrator of this Cryptshare server", recoveryInformation.AdminContactDetails);
            Assert.Throws<Cryptshare.API.CryptshareServerException>(() => ControllerServerIOStatic.ApplyQuickRecoveryCode(ControllerServerIOStatic.GenerateClient(account), "XXXX-XXXX-XXXX-XXXX"));
            Assert.True(ControllerServerIOStatic.ApplyQuickRecoveryCode(ControllerServerIOStatic.GenerateClient(account), viewModel.RecoveryCode));
            viewModel.CheckIfClientIsRecoverable(null);
            Assert.True(viewModel.UserIsAbleToCreateRecoveryCode);
        }

        [Fact]
        public void SmsWithThePasswordGoesToTheGatewayOfTheServerAndARefusedOneComesBack()
        {
            StartServer();
            var message = new SmsGatewayMessageObj("Jane Doe", "+49301234", "jane.doe@example.com", "john@example.org", "+491701234567",
                "31.12.2030", "20301231-ABCDEF", "T-1", _serverUrl, "Offer", "Secret-123");

            Assert.Null(ControllerSmsGatewayStatic.SendSms(_serverUrl, message, "John Smith"));
            var sent = Assert.Single(Directory.GetFiles(Path.Combine(_home, "server", "sms")));
            Assert.Contains("Secret-123", File.ReadAllText(sent));

            message.RecipientNumber = "";
            var refused = ControllerSmsGatewayStatic.SendSms(_serverUrl, message, "John Smith");
            Assert.Equal("John Smith", refused.DisplayName);
            Assert.StartsWith("400", refused.Result);
        }

        /// <summary>The verification code that the server stand-in "mailed" last.</summary>
        private string MailedVerificationCode()
        {
            var mail = Directory.GetFiles(Path.Combine(_home, "server", "verification")).Max();
            return (string)JObject.Parse(File.ReadAllText(mail))["VerificationCode"];
        }
    }
}
