using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using AddinExpress.MSO;
using NLog;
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

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            MainThread = Thread.CurrentThread;
            _isOutlook2007 = HostMajorVersion == 12;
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
