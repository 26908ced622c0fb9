namespace Brirotro.TelneVia.EmailTemplates.TransferRevocation
{
    /// <summary>
    /// Header keys of the Cryptshare notification mails: the transfer's tracking id, and the date of
    /// its revocation, which only a revocation notification carries.
    /// </summary>
    public static class TransferRevocationNotification
    {
        public const string TrackingIdHeaderKey = "cs-trackingid";
        public const string RevocationDateTimeHeaderKey = "cs-revocationdatetime";
    }
}
