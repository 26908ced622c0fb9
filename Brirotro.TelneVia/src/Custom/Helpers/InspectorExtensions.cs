/*
 * Extracts the mail item from an Outlook inspector window and returns null when the inspector
 * shows another kind of item, such as an appointment.
 */
using NLog;
using Brirotro.TelneVia.Utils;
using MSOutlook = Microsoft.Office.Interop.Outlook;

namespace Brirotro.TelneVia.Custom.Helpers
{
  internal static class InspectorExtensions
  {
    private static NLog.Logger log = LogManager.GetCurrentClassLogger();

    internal static MSOutlook.MailItem GetOutlookMailItem(this MSOutlook.Inspector olInspector)
    {
      log.Trace("Trying to derive MailItem out of given 'Inspector...");
      Args.AsRequired<MSOutlook.Inspector>(olInspector, nameof (olInspector));
      // The pattern match also covers a null CurrentItem, which gives null as well.
      if (!(olInspector.CurrentItem is MSOutlook.MailItem currentItem))
      {
        log.Warn("Given Inspector is not from type MailItem. Returning NULL instead.");
        return null;
      }
      return currentItem;
    }
  }
}
