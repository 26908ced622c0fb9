namespace Brirotro.TelneVia.Custom.Main
{
    /// <summary>
    /// Which intro text the file links added to an e-mail get: received files or sent files.
    /// </summary>
    public enum FileLinkInfoTextReplacementType
    {
        RecipientMail,
        SentMail
    }
}
