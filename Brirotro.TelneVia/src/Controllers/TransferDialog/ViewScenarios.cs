namespace Brirotro.TelneVia.Controllers.TransferDialog
{
    /// <summary>
    /// The pages that the transfer dialog shows before the transfer settings.
    /// </summary>
    public enum ViewScenarios
    {
        RecipientsAndAttachments,
        DeclinedRecipientsOnly,
        AttachmentsOnly,
        TransferSettingsOnly
    }
}
