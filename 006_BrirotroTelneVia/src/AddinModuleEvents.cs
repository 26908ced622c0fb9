using AddinExpress.MSO;
using Brirotro.TelneVia.Controllers.TransferManager;
using NLog;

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
                ControllerDownloadManagerStatic.CheckIncomingMailForCryptshareDownload(entryId);
            }
        }
    }

    /// <summary>
    /// The events of one Outlook mail item.
    /// </summary>
    public class OutlookItemEvents : ADXOutlookItemEvents
    {
        public OutlookItemEvents(ADXAddinModule module) : base(module)
        {
        }
    }
}
