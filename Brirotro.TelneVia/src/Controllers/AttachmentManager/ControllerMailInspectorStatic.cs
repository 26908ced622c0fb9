using System.Linq;
using NLog;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.TransferDialog.dataobjects;
using Brirotro.TelneVia.Views.AttachmentManager;
using Brirotro.TelneVia.Windows;
using Tomers.WPF.Localization;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Brirotro.TelneVia.Controllers.AttachmentManager
{
    /// <summary>
    /// Static entries to the Attachment-Manager of a compose window: they find the window's form and hand the work to its <see cref="ControllerMailInspector"/>.
    /// </summary>
    internal class ControllerMailInspectorStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        // Windows max. path length (MAX_PATH)
        private const int MAX_PATH_LENGTH = 260;

        /// <param name="settings">The server settings of the accounts, which the compose window's controller checks.</param>
        public ControllerMailInspectorStatic(DynamicDataModelSettings settings)
        {
        }

        /// <summary>
        /// A mail marked as sensitive (e.g. the support mail) gets Cryptshare in the active compose window, as a new compose window of such a mail does.
        /// </summary>
        public void CheckAutomaticCryptshareActivationOnForward(Outlook.MailItem mailItem, bool changeVisibility)
        {
            if (!mailItem.HasSensitiveInformation())
                return;

            log.Info("The mail is marked as sensitive: activating Cryptshare...");
            var formsCollection = AddinModule.CurrentInstance.adxOlFormsCollection_mailInspector;
            formsCollection.ApplyTo(AddinModule.CurrentInstance.OutlookApp.ActiveInspector());
            SendWithCryptshareButtonPressed(formsCollection, null, changeVisibility);
        }

        /// <summary>
        /// 'SendWithCryptshare' button pressed: see <see cref="ControllerMailInspector.SendWithCryptshareButtonPressed"/>.
        /// Without a form, the form of the active compose window is taken.
        /// </summary>
        public static void SendWithCryptshareButtonPressed(AddinExpress.OL.ADXOlFormsCollectionItem formsCollection, InspectorSubpaneHost form, bool changeVisibility = true)
        {
            if (form == null)
            {
                log.Debug("No form given, taking the form of the active inspector...");
                form = GetActiveForm(formsCollection);
            }

            if (!form.Visible)
            {
                var condition = form.WPFSubPaneHost.ControllerMailInspector.CryptshareHasToStayDeactivated;
                if (condition != null && condition.Condition)
                {
                    log.Info("Cryptshare has to stay deactivated.");
                    new WindowConditionDialog(condition).ShowDialog();
                    return;
                }
            }

            form.WPFSubPaneHost.ControllerMailInspector.SendWithCryptshareButtonPressed(formsCollection, form, changeVisibility);
        }

        /// <summary>
        /// Runs the 'SendWithCryptshare' checks again while the Attachment-Manager stays as it is (e.g. after the configuration wizard).
        /// </summary>
        public static void CheckSequenceAgainWithoutHidePanel(AddinExpress.OL.ADXOlFormsCollectionItem formsCollection, InspectorSubpaneHost form)
        {
            SendWithCryptshareButtonPressed(formsCollection, form, false);
        }

        /// <summary>
        /// Lets the user choose files, which are added like dropped files.
        /// </summary>
        public static void ShowAttachmentFileDialog()
        {
            log.Info("Showing attachment file dialog...");
            var dialog = new Microsoft.Win32.OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog() == true)
            {
                GetActiveForm(AddinModule.CurrentInstance.adxOlFormsCollection_mailInspector).WPFSubPaneHost.ControllerMailInspector.DropFilesToAttachmentManager(dialog.FileNames.ToList());
            }
        }

        public static void RemoveSingleAttachmentFromAttachmentManager(AttachmentObj attachmentObj)
        {
            log.Info("Removing attachment " + attachmentObj?.FileName + " from Attachment-Manager...");
            GetActiveForm(AddinModule.CurrentInstance.adxOlFormsCollection_mailInspector).WPFSubPaneHost.DynamicModelAttachmentManager.Attachments.Remove(attachmentObj);
        }

        public static bool IsFilePathTooLong(string path)
        {
            return path.Length >= MAX_PATH_LENGTH;
        }

        public static void ShowFilenameTooLongDialog(string path)
        {
            new WindowInfo(string.Format(LanguageDictionary.Current.Translate<string>("InfoWindowFilenameTooLongText", "Text"), path)).ShowDialog();
        }

        private static InspectorSubpaneHost GetActiveForm(AddinExpress.OL.ADXOlFormsCollectionItem formsCollection)
        {
            return formsCollection.GetForm(AddinModule.CurrentInstance.OutlookApp.ActiveInspector()) as InspectorSubpaneHost;
        }
    }
}
