using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AddinExpress.MSO;
using Brirotro.TelneVia;
using Brirotro.TelneVia.Controllers.AttachmentManager;
using Brirotro.TelneVia.Controllers.EmailClasssification;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.Models;
using Brirotro.TelneVia.Models.EmailClassification;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Services;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Brirotro.Tests
{
    // The Attachment-Manager's own steps, as far as they run without WPF (ControllerMailInspector holds its WPF view,
    // so its drop, zip and Send-with-Cryptshare sequence are followed through the code only).
    public class AttachmentManagerTests : IDisposable
    {
        private class RibbonControl : IRibbonControl
        {
            public string Id { get; set; }
        }

        private readonly string _home = Path.Combine(Path.GetTempPath(), "brirotro-" + Guid.NewGuid().ToString("N"));

        public AttachmentManagerTests()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_STUB_STORE", Path.Combine(_home, "store"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "data"));
            Directory.CreateDirectory(_home);
        }

        public void Dispose()
        {
            PersistentDataModelUserSettings.Instance.UserAccounts.Clear();
            PersistentDataModelEmailClassification.Instance = new PersistentDataModelEmailClassification();
            if (Directory.Exists(_home))
                Directory.Delete(_home, true);
        }

        private string MakeFile(string relativePath, int bytes)
        {
            var path = Path.Combine(_home, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        [Fact]
        public void DroppedFilesAreRefusedForTooLongPathsAndForTheEncryptedMessage()
        {
            var shortFile = MakeFile("report.pdf", 10);
            var longFile = MakeFile(Path.Combine(new string('a', 120), new string('b', 120), "report.pdf"), 10);

            Assert.False(ControllerMailInspectorStatic.IsFilePathTooLong(shortFile));
            Assert.True(ControllerMailInspectorStatic.IsFilePathTooLong(longFile));
            Assert.True(ConfidentialMessageHelper.IsConfidentialMessage(new FileInfo(MakeFile("Encrypted_Message.eml", 10)).Name));
            Assert.False(ConfidentialMessageHelper.IsConfidentialMessage(new FileInfo(shortFile).Name));
        }

        [Fact]
        public void AttachmentsAboveTheServerThresholdKeepCryptshareActivated()
        {
            var attachmentManager = new DynamicModelAttachmentManager();
            attachmentManager.AttachmentAdd(new AttachmentObj(MakeFile("a.bin", 1536 * 1024)));
            attachmentManager.AttachmentAdd(new AttachmentObj(MakeFile("b.bin", 1024 * 1024)));

            var result = new CloseConditionAttachmentSizeAboveThreshold(attachmentManager.GetSizeInMB, 2, "too large").Evaluate();
            Assert.True(result.Condition);
            Assert.Equal(ConditionType.CantDeactivateCondition, result.ConditionType);
            Assert.Equal("too large", Assert.Single(result.Message));

            attachmentManager.Attachments.RemoveAt(0);
            Assert.False(new CloseConditionAttachmentSizeAboveThreshold(attachmentManager.GetSizeInMB, 2, "too large").Evaluate().Condition);
            // the server's default -1 switches the condition off
            attachmentManager.AttachmentAdd(new AttachmentObj(MakeFile("c.bin", 3 * 1024 * 1024)));
            Assert.False(new CloseConditionAttachmentSizeAboveThreshold(attachmentManager.GetSizeInMB, -1, "too large").Evaluate().Condition);
        }

        [Fact]
        public void ClassificationIsChosenByTheSendersServerAndSelectedInTheMenu()
        {
            PersistentDataModelUserSettings.Instance.UserAccounts.Add(new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = "https://cs.example.com" });
            var addinModule = new AddinModule();

            ControllerEmailClassificationStatic.ActivateEmailClassification();
            Assert.True(PersistentDataModelEmailClassification.Instance.IsClassificationFeatureActive);
            Assert.Null(ControllerEmailClassificationStatic.CheckForClassificationSourceBySmtpAddress("john@elsewhere.example"));
            var classifications = ControllerEmailClassificationStatic.CheckForClassificationSourceBySmtpAddress("Jane.Doe@example.com");
            Assert.Equal("internal", classifications.PreselectionId);

            var menuButtons = addinModule.adxRibbonMenu_EmailClassification.Controls.OfType<ADXRibbonButton>().ToList();
            Assert.Equal(new[] { "Public", "Internal" }, menuButtons.Select(b => b.Caption));
            addinModule.OnAction(new RibbonControl { Id = menuButtons[1].Id });
            Assert.Null(PersistentDataModelEmailClassification.Instance.SelectedClassification); // the menu is disabled until a sender's set is active

            PersistentDataModelEmailClassification.Instance.ActiveClassificationObjectList = classifications;
            ControllerEmailClassificationStatic.ActivateClassificationButtonList();
            addinModule.OnAction(new RibbonControl { Id = menuButtons[1].Id });
            Assert.Equal("internal", PersistentDataModelEmailClassification.Instance.SelectedClassification.ID);
            Assert.Equal("Internal", addinModule.adxRibbonMenu_EmailClassification.Caption);
            Assert.True(ControllerEmailClassificationStatic.IsClassificationActiveForThisRun());

            addinModule.OnAction(new RibbonControl { Id = menuButtons[0].Id });
            Assert.Equal("Public", addinModule.adxRibbonMenu_EmailClassification.Caption);
            Assert.False(ControllerEmailClassificationStatic.IsClassificationActiveForThisRun()); // "Public" does not use Cryptshare

            // a preselection naming no classification of the set selects the first one (the preselection's timer, which
            // would press Send with Cryptshare, whose pane needs WPF, does not fire here: no message loop runs)
            classifications.PreselectionId = "confidential";
            PersistentDataModelEmailClassification.Instance.SelectedClassification = null;
            ControllerEmailClassificationStatic.SetPreselectedClassification();
            Assert.Equal("public", PersistentDataModelEmailClassification.Instance.SelectedClassification.ID);
        }

        [Fact]
        public void ClassificationWhiteAndBlackListsRefuseRecipients()
        {
            var recipients = new List<string> { "anna@example.com", "bob@partner.example", "carl@competitor.example" };

            Assert.Empty(ControllerEmailClassificationStatic.GetFaildRecipients(recipients));
            Assert.Equal(new[] { "carl@competitor.example" }, ControllerEmailClassificationStatic.GetFaildRecipients(recipients, null, new List<string> { "competitor.example" }));
            Assert.Equal(new[] { "bob@partner.example", "carl@competitor.example" }, ControllerEmailClassificationStatic.GetFaildRecipients(recipients, new List<string> { "example.com" }));
            Assert.Equal(new[] { "carl@competitor.example" }, ControllerEmailClassificationStatic.GetFaildRecipients(recipients, new List<string> { "example.com", "partner.example" }, new List<string> { "competitor.example" }));
        }

        [Fact]
        public void RequestResponseDoesNotKeepThePreviousMailsSender()
        {
            // the "request response" button of the explorer answers the selected mail's sender
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_home, "store")).FullName, "Account.xml"),
                "<Account><SmtpAddress>jane.doe@example.com</SmtpAddress><DisplayName>Jane Doe</DisplayName></Account>");
            PersistentDataModelUserSettings.Instance.UserAccounts.Add(new AccountSettingsObj { EMailAddress = "jane.doe@example.com", ServerUrl = "https://cs.example.com" });
            var addinModule = new AddinModule();
            addinModule.OnConnection(new Application());
            var eml = Path.Combine(_home, "hello.eml");
            File.WriteAllText(eml, "From: anna@partner.example\r\nTo: jane.doe@example.com\r\nSubject: Hello\r\n\r\nHello\r\n");
            var received = (MailItem)addinModule.OutlookApp.Session.GetItemFromID(RedemptionHelper.ImportEmlToInbox(eml, "jane.doe@example.com", null, null));
            var itemContext = new ItemContextService(PersistentDataModelUserSettings.Instance);

            itemContext.SetLastSelectedMailItem(received);
            itemContext.UpdateInformation();
            Assert.Equal("anna@partner.example", itemContext.SenderSmtpAddress);

            itemContext.SetLastSelectedMailItem((MailItem)addinModule.OutlookApp.CreateItem(OlItemType.olMailItem)); // a draft: no sender
            itemContext.UpdateInformation();
            Assert.Null(itemContext.SenderSmtpAddress);
        }
    }
}
