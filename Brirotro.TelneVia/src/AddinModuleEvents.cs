using System;
using AddinExpress.MSO;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Custom.Helpers;
using NLog;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

namespace Brirotro.TelneVia
{
    /// <summary>
    /// The handlers of the Outlook events the add-in listens to.
    /// </summary>
    public class AddinModuleEvents
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static AddinModuleEvents Instance { get; private set; }

        /// <summary>
        /// The events of the mail item open in the active inspector.
        /// </summary>
        public OutlookItemEvents OutlookItemEvents { get; }

        internal AddinModuleEvents(AddinModule module)
        {
            OutlookItemEvents = new OutlookItemEvents(module);
            Instance = this;
        }

        /// <summary>
        /// New mails arrived: each one that is a Cryptshare notification becomes a download.
        /// </summary>
        public void adxOutlookEvents_NewMailEx(object sender, string entryIDCollection)
        {
            foreach (var entryId in entryIDCollection.Split(','))
            {
                log.Debug("New mail " + entryId);
                try
                {
                    ControllerDownloadManagerStatic.CheckIncomingMailForCryptshareDownload(entryId);
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Failed to check the new mail " + entryId + " for a Cryptshare download!");
                }
            }
        }
    }

    /// <summary>
    /// The events of one Outlook mail item: a reply to or forward of a mail with sensitive information
    /// carries that mark, so that it is sent with Cryptshare as well.
    /// </summary>
    public class OutlookItemEvents : ADXOutlookItemEvents
    {
        public OutlookItemEvents(ADXAddinModule module) : base(module)
        {
        }

        public override void ProcessReply(object response, ADXCancelEventArgs e) => MarkResponse(response);

        public override void ProcessReplyAll(object response, ADXCancelEventArgs e) => MarkResponse(response);

        public override void ProcessForward(object forward, ADXCancelEventArgs e) => MarkResponse(forward);

        private void MarkResponse(object response)
        {
            var mail = ItemObj as MailItem;
            if (mail != null && mail.HasSensitiveInformation())
                (response as MailItem)?.MarkAsSensitiveInformation();
        }
    }
}
