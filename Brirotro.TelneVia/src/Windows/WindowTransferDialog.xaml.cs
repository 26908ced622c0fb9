#region using-directives
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Brirotro.TelneVia.Controllers.EmailClasssification;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Models.EmailClassification;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.Views.AttachmentManager;
using Tomers.WPF.Localization;
#endregion

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowTransferDialog.xaml: the transfer dialog of a mail. It requests the policy of the
    /// server for the mail, then shows its pages (recipients, attachments, transfer settings and password, SMS numbers)
    /// and starts the transfer.
    /// </summary>
    public partial class WindowTransferDialog : Window
    {
        #region fields
        private static Logger log = LogManager.GetCurrentClassLogger();

        private readonly Inspector _inspector;
        private readonly InspectorSubpaneHost _form;
        private bool _closed;
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowTransferDialog"/> class.
        /// </summary>
        /// <param name="inspector">The inspector of the mail to send.</param>
        /// <param name="form">The task pane of the inspector.</param>
        public WindowTransferDialog(Inspector inspector, InspectorSubpaneHost form)
        {
            this.InitializeComponent();
            _inspector = inspector;
            _form = form;

            this.Title = LanguageDictionary.Current.Translate<string>("TransDiaWindowHeader", "Text");
            this.Icon = new CryptshareResourceManager().CryptShareWindowIcon;

            DynamicDataModelTransferDialog = new DynamicDataModelTransferDialog();
            this.DataContext = DynamicDataModelTransferDialog;
            ControllerViewRecipients = new ControllerViewRecipients(this);
            ControllerViewAttachments = new ControllerViewAttachments(this);
            ControllerNavigationTransferDialog = new ControllerNavigationTransferDialog(this);

            this.Closed += (sender, e) =>
            {
                _closed = true;
                DynamicModelInspectorAssignement.Instance.TransferDialogList.Remove(this);
            };
            ThemeChanger.Instance.ChangeTheme(this);
        }
        #endregion

        #region properties
        public DynamicDataModelTransferDialog DynamicDataModelTransferDialog { get; }

        public ControllerNavigationTransferDialog ControllerNavigationTransferDialog { get; }

        public ControllerViewAttachments ControllerViewAttachments { get; }

        public ControllerViewRecipients ControllerViewRecipients { get; }

        /// <summary>
        /// The TO, CC and BCC recipients of the mail; the recipients page removes the dropped ones.
        /// </summary>
        public RecipientsTypeObj RecipientsType { get; private set; }

        /// <summary>
        /// The transfer of this dialog: policy, passwords and upload.
        /// </summary>
        public CryptshareTransferSequenceObj CryptTransSeqObj { get; private set; }
        #endregion

        #region methods
        /// <summary>
        /// Requests the policy for the recipients in a separate thread, then shows the pages of the dialog.
        /// </summary>
        /// <param name="accSettingsObj">The account that sends.</param>
        /// <param name="recipients">The recipients of the mail.</param>
        /// <param name="attachments">The attachments of the attachment manager.</param>
        public void CryptshareTransferRequirementsAsync(AccountSettingsObj accSettingsObj, RecipientsTypeObj recipients, ObservableCollection<AttachmentObj> attachments)
        {
            RecipientsType = recipients;
            TransferSettingsObj transSettingsObj = new TransferSettingsObj { TransferClassification = PersistentDataModelEmailClassification.Instance.SelectedClassification };

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
            {
                log.Info("Starting CryptshareTransferSequenceObj in separate thread...");
                e.Result = new CryptshareTransferSequenceObj(accSettingsObj, _form, DynamicDataModelTransferDialog, attachments, recipients, this, transSettingsObj, _inspector);
            };
            bw.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    log.Error(e.Error, "Failed to request the transfer requirements!");
                    ControllerExceptionsStatic.ProcessException(e.Error);
                    this.Close();
                    return;
                }

                CryptTransSeqObj = (CryptshareTransferSequenceObj)e.Result;
                if (_closed)
                {
                    log.Debug("The transfer dialog was closed while requesting the transfer requirements.");
                    return;
                }

                // The sequence hides the progress bar when the policy was checked completely; otherwise it has shown the error.
                if (DynamicDataModelTransferDialog.PolicyRuleDto == null || DynamicDataModelTransferDialog.CircularProgressBarIsVisible)
                {
                    log.Warn("The transfer requirements could not be determined. The transfer dialog will be closed.");
                    this.Close();
                    return;
                }

                ShowPages();
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Chooses the pages by the declined recipients and the transfer limit and shows the first one.
        /// </summary>
        private void ShowPages()
        {
            try
            {
                if (ControllerEmailClassificationStatic.IsClassificationActiveForThisRun())
                {
                    ControllerEmailClassificationStatic.RecorrectDynamicModelTransferDialogByClassificationSetting(DynamicDataModelTransferDialog.PolicyRuleDto, PersistentDataModelEmailClassification.Instance.SelectedClassification);
                }

                bool declinedRecipients = DynamicDataModelTransferDialog.DeclinedRecipientList.Count > 0;
                bool oversize = DynamicDataModelTransferDialog.CurrentTransferSize > DynamicDataModelTransferDialog.AllowedTransferSize;
                log.Debug("Declined recipients: {0} | transfer size above the limit: {1}", declinedRecipients, oversize);

                if (oversize)
                {
                    ControllerViewAttachments.InitializeTransferIndicator(DynamicDataModelTransferDialog.AllowedTransferSize, DynamicDataModelTransferDialog.CurrentTransferSize);
                }

                ControllerViewTransferSettingsStatic.InitializeTransferSettings(this, ControllerNavigationTransferDialog.ViewTransferSettings);

                ControllerNavigationTransferDialog.InitializeViewChain(
                    declinedRecipients && oversize ? ViewScenarios.RecipientsAndAttachments
                    : declinedRecipients ? ViewScenarios.DeclinedRecipientsOnly
                    : oversize ? ViewScenarios.AttachmentsOnly
                    : ViewScenarios.TransferSettingsOnly);
            }
            catch (System.Exception ex)
            {
                log.Error(ex, "Failed to show the pages of the transfer dialog!");
                ControllerExceptionsStatic.ProcessException(ex);
                this.Close();
            }
        }

        /// <summary>
        /// Starts the upload of the active attachments to the accepted recipients with the chosen transfer settings.
        /// </summary>
        public void StartTransfer()
        {
            log.Info("Starting the transfer...");
            CryptTransSeqObj.StartUpload(DynamicDataModelTransferDialog.Attachments, DynamicDataModelTransferDialog.AcceptedRecipientList, ControllerNavigationTransferDialog.ViewTransferSettings);
        }
        #endregion
    }
}
