/*
 * Reads and writes internet headers and custom properties on Outlook and Redemption mail items.
 * Writing a header goes through Redemption, while reading uses the Outlook property accessor with
 * the header name appended to a named-property namespace prefix. The sensitivity flag and the
 * revocation check are built on these accessors.
 */
using NLog;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Custom.Redemption;
using Brirotro.TelneVia.EmailTemplates.TransferRevocation;
using Redemption;
using MSOutlook = Microsoft.Office.Interop.Outlook;

namespace Brirotro.TelneVia.Custom.Helpers
{
  public static class MailItemExtensions
  {
    private static NLog.Logger log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// The header key is appended directly to this prefix, which must end with "/".
    /// </summary>
    private const string MimeHeaderSchemaName = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

    public static void AddMimeHeader(this RDOMail mail, string key, string value)
    {
      MailItemExtensions.log.Trace("Adding a mime header with key '" + key + "' and value '" + value + "'...");
      RedemptionHelper.AddXHeaderToRdoMailItem(mail, key, value);
    }

    public static string GetMimeHeader(this MSOutlook.MailItem mail, string key)
    {
      try
      {
        MailItemExtensions.log.Trace("Trying to access mail header '" + key + "'...");
        // A header that is missing makes the property accessor throw COMException, which is turned
        // into null below.
        object property = mail.PropertyAccessor.GetProperty(MimeHeaderSchemaName + key);
        MailItemExtensions.log.Trace(string.Format("Header result: {0}", property));
        // The dynamic cast converts the returned object to string at run time; a non-string value
        // would throw.
        return (dynamic) property;
      }
      catch (System.Runtime.InteropServices.COMException)
      {
        // Returning null here is how callers such as IsRevocationNotification detect that a header
        // is absent.
        return null;
      }
    }

    public static void MarkAsSensitiveInformation(this MSOutlook.MailItem mailItem)
    {
      MailItemExtensions.log.Trace("Marking the Outlook mail item for 'sensitive data'...");
      EmailDataHelper.AddCS4OPROPS(mailItem, "CS4OPROPS-SensitiveInformation", true);
    }

    public static bool HasSensitiveInformation(this MSOutlook.MailItem mailItem)
    {
      MailItemExtensions.log.Trace("Checking if the Outlook mail item is marked as 'sensitive data'...");
      // If the property read returns null, Convert.ToBoolean gives false, so an unmarked mail
      // counts as not sensitive.
      return System.Convert.ToBoolean(EmailDataHelper.GetCS4OPROPS<object>(mailItem, "CS4OPROPS-SensitiveInformation"));
    }

    public static bool IsRevocationNotification(this MSOutlook.MailItem mail)
    {
      MailItemExtensions.log.Trace("Checking if the Outlook mail item is revocation email...");
      // Only the presence of the header matters; its value is not parsed.
      return mail.GetMimeHeader(TransferRevocationNotification.RevocationDateTimeHeaderKey) != null;
    }
  }
}
