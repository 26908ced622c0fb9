/*
 * Exposes a fixed set of string keys, one per static read-only property, naming the values a
 * notification mail carries: addresses, sender details, subject, body, head, expiry date,
 * recipient and file lists, and display or security flags. Several keys repeat in
 * SentMailPlaceHolder as separate literals, so changing one here leaves the other class unchanged.
 */
namespace Brirotro.TelneVia.Custom.Main
{
    public class NotificationMailPlaceHolder
    {
        public static string ServerUrl { get { return "baseurl"; } }
        public static string ReplyUrl { get { return "replyURL"; } }
        public static string LinkRel { get { return "linkrel"; } }
        public static string SenderName { get { return "name"; } }
        public static string SenderPhone { get { return "phone"; } }
        public static string SenderEmail { get { return "email"; } }
        public static string MessageSubject { get { return "subject"; } }
        public static string MessageBody { get { return "message"; } }
        public static string MessageHead { get { return "head"; } }
        /// <summary>
        /// These keys use numbered suffixes instead of descriptive text: list_1, list_2 and list_3
        /// tell the To list, CC list and file list apart.
        /// </summary>
        public static string ExpirationDate { get { return "date_1"; } }
        public static string ListRecipientsTO { get { return "list_1"; } }
        public static string ListRecipientsCC { get { return "list_2"; } }
        public static string ListFiles { get { return "list_3"; } }
        public static string SecurityMode { get { return "securityMode"; } }
        public static string ShowClassificationAbove { get { return "showClassificationAbove"; } }
        public static string ShowClassificationBelow { get { return "showClassificationBelow"; } }
        public static string TrackingId { get { return "trackingId"; } }
        /// <summary>
        /// The key text differs from the property name, so search for the string itself when
        /// tracing where this value is used.
        /// </summary>
        public static string PasswordSentViaSms { get { return "passwordSendViaSms"; } }
        public static string OmitCharsetInMetaTag { get { return "omitCharsetInMetaTag"; } }
        public static string StyleReplacement { get { return "styleReplacement"; } }
    }
}
