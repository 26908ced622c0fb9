namespace Brirotro.TelneVia.Models.SMS.dataobjects
{
    /// <summary>
    /// Defines data used in template for transfer Sms message
    /// </summary>
    internal class SmsGatewayMessageObj
    {
        /// <summary>
        /// Leaves every property null until a caller assigns it through the setters.
        /// </summary>
        public SmsGatewayMessageObj()
        {
            
        }

        /// <summary>
        /// Creates a new instance of the object.
        /// </summary>
        /// <param name="senderName">Full name of the sender</param>
        /// <param name="senderNumber">Phone number of the sender</param>
        /// <param name="senderSmtp">SMTP of the sender</param>
        /// <param name="recipientSmtp">SMTP of the recipient</param>
        /// <param name="recipientNumber">Phone number of the recipient</param>
        /// <param name="availableToDate">Download expiry</param>
        /// <param name="trackingId"></param>
        /// <param name="transferId"></param>
        /// <param name="serverUrl">URL to the Cryptshare webserver</param>
        /// <param name="emailSubject"></param>
        /// <param name="password"></param>
        public SmsGatewayMessageObj(string senderName, string senderNumber, string senderSmtp,
            string recipientSmtp, string recipientNumber, string availableToDate,
            string trackingId, string transferId, string serverUrl, string emailSubject, string password)
        {
            // Arguments are assigned in parameter order with no checks. The sender and recipient
            // numbers and SMTP values are all strings, so swapped arguments still compile.
            SenderName = senderName;
            SenderNumber = senderNumber;
            SenderSmtp = senderSmtp;
            RecipientSmtp = recipientSmtp;
            RecipientNumber = recipientNumber;
            // The expiry stays a preformatted string and reaches the template as given, without
            // date parsing.
            AvailableToDate = availableToDate;
            TrackingId = trackingId;
            TransferId = transferId;
            ServerUrl = serverUrl;
            EmailSubject = emailSubject;
            Password = password;
        }

        /// <summary>
        /// Full name of the sender
        /// </summary>
        public string SenderName { get; set; }

        /// <summary>
        /// Phone number of the sender
        /// </summary>
        public string SenderNumber { get; set; }

        /// <summary>
        /// SMTP of the sender
        /// </summary>
        public string SenderSmtp { get; set; }

        /// <summary>
        /// SMTP of the recipient
        /// </summary>
        public string RecipientSmtp { get; set; }

        /// <summary>
        /// Phone number of the recipient
        /// </summary>
        public string RecipientNumber { get; set; }

        /// <summary>
        /// Download expiry
        /// </summary>
        public string AvailableToDate { get; set; }

        /// <summary>
        /// Tracking and transfer IDs are both plain strings. Only their constructor position tells
        /// them apart.
        /// </summary>
        public string TrackingId { get; set; }

        public string TransferId { get; set; }

        /// <summary>
        /// URL to the Cryptshare webserver
        /// </summary>
        public string ServerUrl { get; set; }

        public string EmailSubject { get; set; }
        public string Password { get; set; }
    }
}
