using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Brirotro.TelneVia.controllers;
using Brirotro.TelneVia.Controllers;
using Brirotro.TelneVia.Controllers.AttachmentManager;
using Brirotro.TelneVia.Controllers.EmailClasssification;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Views.AttachmentManager;
using Brirotro.TelneVia.Views.TransferManager;
using NLog;
using NLog.Config;
using Tomers.WPF.Localization;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Brirotro.TelneVia
{
    [Guid("3C1F0B7E-5A2D-4E8B-9C61-2F4A7D0E8B53"), ProgId("TelneVia.AddinModule")]
    public class AddinModule : ADXAddinModule
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region helping methods

        public AddinModule()
        {
            InitializeComponent();
        }

        public override IContainer GetContainer()
        {
            if (components == null)
                components = new Container();
            return components;
        }

        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }

        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

        public new static AddinModule CurrentInstance
        {
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }

        public Outlook._Application OutlookApp
        {
            get { return HostApplication as Outlook._Application; }
        }

        /// <summary>The thread of Outlook that the add-in runs on.</summary>
        public Thread MainThread { get; private set; }

        /// <summary>Logging to the Cryptshare server; null until it is configured.</summary>
        public Logging.RemoteLogging RemoteLogging { get; private set; }

        public bool _isOutlook2007;
        #endregion

        #region add-in events

        /// <summary>The named pipe that the URL-scheme handler (cryptshare:reroute:&lt;EntryID&gt;) writes to.</summary>
        internal const string ProtocolPipeName = "TelneViaProtocolPipe";

        private SynchronizationContext _addinContext;

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            MainThread = Thread.CurrentThread;
            _isOutlook2007 = HostMajorVersion == 12;
            _addinContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
            new AddinModuleEvents(this);

            Run("Configuring the logging", () => LogManager.Configuration = new XmlLoggingConfiguration(Path.Combine(ApplicationPathController.GetApplicationLocation(), "NLog.config")));
            Run("Loading the user settings", ControllerSystemIOStatic.LoadSettings);
            Run("Registering the UI languages", () =>
            {
                foreach (var languageFile in LanguageController.GetUILanguageFiles())
                    LanguageDictionary.RegisterDictionary(languageFile.Key, languageFile.Value);
                LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo(LanguageController.GetSupportedUILanguage());
            });
            Run("Reading the Outlook accounts", () =>
            {
                PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.Clear();
                foreach (var account in EmailDataHelper.GetAllAvailableUserAccount())
                {
                    PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts.Add(account);
                    if (account.IsDelegateMailbox)
                        ControllerDelegateMailboxes.RegisterDelegateMailbox(account.AccountEmail, PersistentDataModelUserSettings.Instance.DateOfLastOutlookShutdown, AddinModuleEvents.Instance.adxOutlookEvents_NewMailEx);
                }
            });
            Run("Listing the accounts for the upload manager's filter", () =>
            {
                DynamicDataModelTransferManagerList.Instance.AvailableAccounts.Clear();
                DynamicDataModelTransferManagerList.Instance.AvailableAccounts.Add("*");
                foreach (var account in PersistentDataModelUserSettings.Instance.AvailableOutlookAccounts)
                    DynamicDataModelTransferManagerList.Instance.AvailableAccounts.Add(account.AccountEmail);
            });
            Run("Loading the server settings", ControllerSettingsStatic.LoadServerSettingsOnStartupAsync);
            Run("Activating the e-mail classification", ControllerEmailClassificationStatic.ActivateEmailClassification);
            Run("Starting the protocol pipe server", StartProtocolPipeServer);
            Run("Configuring the remote logging", () =>
            {
                RemoteLogging = new Logging.RemoteLogging();
                RemoteLogging.Configure();
            });
            Run("Loading the transfer history", ControllerSystemIOStatic.LoadTransferHistory);
            Run("Searching the notifications received while Outlook was closed", ControllerDownloadManagerStatic.CheckForNotificationEmailsWhileOutlookWasShutdown);
        }

        private static void Run(string step, Action action)
        {
            try
            {
                log.Info(step + "...");
                action();
            }
            catch (Exception ex)
            {
                log.Error(ex, step + " failed!");
            }
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            log.Info("Outlook shuts down.");
            try
            {
                foreach (var upload in ControllerUploadManagerStatic.CheckForRunningUploads()?.Values.ToList() ?? Enumerable.Empty<Tuple<Models.TrasnferManager.dataobjects.TransferUploadInfoObj, Cryptshare.API.Client>>())
                    ControllerUploadManagerStatic.StopUpload(upload.Item1);
                foreach (var download in ControllerDownloadManagerStatic.CheckForRunningDownloads()?.Keys.ToList() ?? Enumerable.Empty<string>())
                    ControllerDownloadManagerStatic.StopDownload(download);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to stop the running transfers!");
            }

            PersistentDataModelUserSettings.Instance.DateOfLastOutlookShutdown = DateTime.Now;
            Run("Saving the user settings", ControllerSystemIOStatic.SaveSettings);
            Run("Saving the transfer history", ControllerSystemIOStatic.SaveTransferHistory);
        }

        /// <summary>
        /// Serves the named pipe of the URL-scheme handler: each line is the EntryID of a notification mail,
        /// whose download is started on the add-in's thread.
        /// </summary>
        private void StartProtocolPipeServer()
        {
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (var pipe = new NamedPipeServerStream(ProtocolPipeName))
                        {
                            pipe.WaitForConnection();
                            var entryId = new StreamReader(pipe).ReadLine();
                            _addinContext.Post(_ => StartDownloadByEntryId(entryId), null);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "The protocol pipe server failed!");
                    }
                }
            }) { IsBackground = true, Name = ProtocolPipeName }.Start();
        }

        private void StartDownloadByEntryId(string entryId)
        {
            log.Info("Download requested through the protocol pipe: " + entryId);
            try
            {
                ShowTransferManagerAndStartDownload(entryId);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to start the download of " + entryId + "!");
            }
        }

        private void ShowTransferManagerAndStartDownload(string entryId)
        {
            ControllerTransferManagerStatic.ShowTransManager(0, true);
            var host = adxOlFormsCollection_mailExplorer.GetForm(OutlookApp.ActiveExplorer()) as ExplorerSubpaneHost;
            if (host != null)
                ControllerTransferManagerStatic.StartDownloadByEntryId(entryId, host.WPFSubpaneHostExplorer);
        }

        #endregion

        #region Outlook events

        /// <summary>The new compose window, not shown yet: its one-time work waits for its first activation.</summary>
        private object _newInspector;

        private void adxOutlookEvents_NewInspector(object sender, object inspector, string folderName)
        {
            try
            {
                var mail = (inspector as Outlook.Inspector)?.CurrentItem as Outlook.MailItem;
                if (mail == null)
                    return;

                AddinModuleEvents.Instance.OutlookItemEvents.RemoveConnection();
                AddinModuleEvents.Instance.OutlookItemEvents.ConnectTo(mail, true);
                _newInspector = inspector;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to handle the new inspector!");
            }
        }

        /// <summary>
        /// The first activation of a new compose window: it is the active inspector and has its form now.
        /// </summary>
        private void NewInspectorShown(object inspector)
        {
            try
            {
                var mail = (Outlook.MailItem)((Outlook.Inspector)inspector).CurrentItem;

                // The file list of a draft made by VelneDor or of an earlier Cryptshare transfer
                var files = EmailDataHelper.GetCS4OPROPS<string>(mail, "CS4OPROPS");
                if (string.IsNullOrEmpty(files) && !mail.HasSensitiveInformation())
                    return;

                ShowAttachmentManager(inspector, files);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to handle the new inspector!");
            }
        }

        private void ShowAttachmentManager(object inspector, string files)
        {
            adxOlFormsCollection_mailInspector.ApplyTo(inspector);
            var form = adxOlFormsCollection_mailInspector.GetForm(inspector) as InspectorSubpaneHost;
            ControllerMailInspectorStatic.SendWithCryptshareButtonPressed(adxOlFormsCollection_mailInspector, form);
            if (!string.IsNullOrEmpty(files))
                form?.WPFSubPaneHost.ControllerMailInspector.DropFilesToAttachmentManager(files.GetListFromDelimitedString(";"));
        }

        private void adxOutlookEvents_InspectorActivate(object sender, object inspector, string folderName)
        {
            var firstActivation = inspector == _newInspector;
            if (firstActivation)
            {
                _newInspector = null;
                NewInspectorShown(inspector);
            }

            try
            {
                ControllerEmailClassificationStatic.ShowOrDeactivateEmailClassification(inspector, firstActivation);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to show the classification of the mail!");
            }
        }

        private void adxOutlookEvents_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            try
            {
                e.Cancel = CryptshareHasToStayActivated(e.Item);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to check the close conditions of the sent mail!");
            }
        }

        /// <summary>
        /// A mail sent by Outlook itself, not with Cryptshare: a close condition may forbid that.
        /// </summary>
        private bool CryptshareHasToStayActivated(object item)
        {
            var inspector = OutlookApp.ActiveInspector();
            var form = inspector?.CurrentItem == item ? adxOlFormsCollection_mailInspector.GetForm(inspector) as InspectorSubpaneHost : null;
            var condition = form?.WPFSubPaneHost.ControllerMailInspector.CryptshareHasToStayActivated;
            if (condition == null || !condition.Condition)
                return false;

            log.Info("The mail may not be sent without Cryptshare.");
            new Windows.WindowConditionDialog(condition).ShowDialog();
            return true;
        }

        #endregion

        #region ribbon

        /// <summary>
        /// 'Send with Cryptshare' of the compose window's ribbon (also started by the classification with (null, null)).
        /// </summary>
        public void StartSendWithCryptshare(object sender, IRibbonControl control)
        {
            log.Info("Starting 'Send with Cryptshare'...");
            Outlook.Inspector inspector = OutlookApp.ActiveInspector();
            adxOlFormsCollection_mailInspector.ApplyTo(inspector);
            Controllers.AttachmentManager.ControllerMailInspectorStatic.SendWithCryptshareButtonPressed(adxOlFormsCollection_mailInspector, adxOlFormsCollection_mailInspector.GetForm(inspector) as Views.AttachmentManager.InspectorSubpaneHost);
        }

        /// <summary>
        /// Shows the selected classification on the classification menu.
        /// </summary>
        public void SetEmailClassificationButtons(int colorId, string label)
        {
            log.Debug($"Setting classification menu to '{label}' (color {colorId})...");
            adxRibbonMenu_EmailClassification.Caption = label;
        }

        /// <summary>
        /// Builds the items of the classification menu from the classification sets.
        /// </summary>
        public void LoadEmailClassificationButton()
        {
            log.Info("Loading classification menu...");
            adxRibbonMenu_EmailClassification.Controls.Clear();
            foreach (var classificationSet in Models.EmailClassification.PersistentDataModelEmailClassification.Instance.ListOfClassificationSets.Values)
            {
                foreach (var classification in classificationSet.ClassificationSettingsList)
                {
                    var button = new ADXRibbonButton(components)
                    {
                        Caption = classification.Label,
                        Id = "adxRibbonButton_EmailClassification" + adxRibbonMenu_EmailClassification.Controls.Count
                    };
                    button.OnClick += (s, c) =>
                    {
                        log.Info("Classification '" + classification.Label + "' selected.");
                        Models.EmailClassification.PersistentDataModelEmailClassification.Instance.SelectedClassification = classification;
                        Controllers.Main.ControllerInspectorUiStateStatic.SetStateProperty("Classification", classification.ID);
                        SetEmailClassificationButtons(classification.ColorId, classification.Label);
                    };
                    adxRibbonMenu_EmailClassification.Controls.Add(button);
                }
            }
        }

        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.adxOlFormsManager = new AddinExpress.OL.ADXOlFormsManager(this.components);
            this.adxOlFormsCollection_mailInspector = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxOlFormsCollection_mailExplorer = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxRibbonTab_mailInspector = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup_cryptshare = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton_sendWithCryptshare = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonMenu_EmailClassification = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            // 
            // adxOlFormsManager
            // 
            this.adxOlFormsManager.Items.Add(this.adxOlFormsCollection_mailInspector);
            this.adxOlFormsManager.Items.Add(this.adxOlFormsCollection_mailExplorer);
            // 
            // adxOlFormsCollection_mailInspector
            // 
            this.adxOlFormsCollection_mailInspector.FormClassName = "Brirotro.TelneVia.Views.AttachmentManager.InspectorSubpaneHost";
            // 
            // adxOlFormsCollection_mailExplorer
            // 
            this.adxOlFormsCollection_mailExplorer.ExplorerItemTypes = AddinExpress.OL.ADXOlExplorerItemTypes.olMail;
            this.adxOlFormsCollection_mailExplorer.FormClassName = "Brirotro.TelneVia.Views.TransferManager.ExplorerSubpaneHost";
            // 
            // adxRibbonTab_mailInspector
            // 
            this.adxRibbonTab_mailInspector.Caption = "Cryptshare";
            this.adxRibbonTab_mailInspector.Controls.Add(this.adxRibbonGroup_cryptshare);
            this.adxRibbonTab_mailInspector.Id = "adxRibbonTab_mailInspector";
            this.adxRibbonTab_mailInspector.IdMso = "TabNewMailMessage";
            // 
            // adxRibbonGroup_cryptshare
            // 
            this.adxRibbonGroup_cryptshare.Caption = "Cryptshare";
            this.adxRibbonGroup_cryptshare.Controls.Add(this.adxRibbonButton_sendWithCryptshare);
            this.adxRibbonGroup_cryptshare.Controls.Add(this.adxRibbonMenu_EmailClassification);
            this.adxRibbonGroup_cryptshare.Id = "adxRibbonGroup_cryptshare";
            // 
            // adxRibbonButton_sendWithCryptshare
            // 
            this.adxRibbonButton_sendWithCryptshare.Caption = "Send with Cryptshare";
            this.adxRibbonButton_sendWithCryptshare.Id = "adxRibbonButton_sendWithCryptshare";
            this.adxRibbonButton_sendWithCryptshare.OnClick += new AddinExpress.MSO.ADXRibbonOnClick_EventHandler(this.StartSendWithCryptshare);
            // 
            // adxRibbonMenu_EmailClassification
            // 
            this.adxRibbonMenu_EmailClassification.Caption = "Classification";
            this.adxRibbonMenu_EmailClassification.Enabled = false;
            this.adxRibbonMenu_EmailClassification.Id = "adxRibbonMenu_EmailClassification";
            // 
            // AddinModule
            // 
            this.AddinName = "Cryptshare for Outlook";
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.NewMailEx += new AddinExpress.MSO.ADXOlNewMailEx_EventHandler((s, entryIDs) => AddinModuleEvents.Instance.adxOutlookEvents_NewMailEx(s, entryIDs));
            this.adxOutlookEvents.NewInspector += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_NewInspector);
            this.adxOutlookEvents.InspectorActivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_InspectorActivate);
            this.adxOutlookEvents.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(this.adxOutlookEvents_ItemSend);
        }

        private System.ComponentModel.IContainer components;
        private AddinExpress.OL.ADXOlFormsManager adxOlFormsManager;
        public AddinExpress.OL.ADXOlFormsCollectionItem adxOlFormsCollection_mailInspector;
        public AddinExpress.OL.ADXOlFormsCollectionItem adxOlFormsCollection_mailExplorer;
        private AddinExpress.MSO.ADXRibbonTab adxRibbonTab_mailInspector;
        private AddinExpress.MSO.ADXRibbonGroup adxRibbonGroup_cryptshare;
        private AddinExpress.MSO.ADXRibbonButton adxRibbonButton_sendWithCryptshare;
        public AddinExpress.MSO.ADXRibbonMenu adxRibbonMenu_EmailClassification;
        private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookEvents;
        #endregion
    }
}
