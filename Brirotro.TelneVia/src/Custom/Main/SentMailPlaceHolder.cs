/*
 * Exposes string keys, one per static read-only property, for the values a sent-mail message
 * carries. Many of them, such as baseurl, subject, message, head, date_1, list_3, securityMode and
 * trackingId, are identical to NotificationMailPlaceHolder keys.
 */
namespace Brirotro.TelneVia.Custom.Main
{
    public class SentMailPlaceHolder
    {
        public static string TrackingId { get { return "trackingId"; } }
        public static string ServerUrl { get { return "baseurl"; } }
        public static string MessageSubject { get { return "subject"; } }
        public static string MessageBody { get { return "message"; } }
        public static string MessageHead { get { return "head"; } }
        public static string ExpirationDate { get { return "date_1"; } }
        public static string ListFiles { get { return "list_3"; } }
        public static string WillNotify { get { return "willnotify"; } }
        public static string PasswordArchived { get { return "passwordarchived"; } }
        public static string RecipientLanguage { get { return "recipientlang"; } }
        public static string SecurityMode { get { return "securityMode"; } }
        public static string PasswordSentViaTextMessage { get { return "sentviatextmessage"; } }
        public static string RevocationUrl { get { return "revocationURL"; } }
        /// <summary>
        /// date_2 keeps the numbered-suffix pattern, so it does not collide with date_1 used for
        /// ExpirationDate.
        /// </summary>
        public static string ProvisionDate { get { return "date_2"; } }

        public static string MessageIsRawHtmlIdentifier { get { return "message_is_raw_html"; } }
    }
}
