namespace Brirotro.TelneVia.Custom.Helpers
{
    /// <summary>
    /// How a mail of a delegate mailbox is sent.
    /// </summary>
    public enum DelegationType
    {
        None,
        SendAs,
        SendOnBehalfOf
    }
}
