namespace Brirotro.TelneVia.Custom.TransferDialog
{
    /// <summary>
    /// The first number entry of a recipient adds entries and opens the address book; an additional one can be removed.
    /// </summary>
    public enum NumberEntryStyle
    {
        FirstNumberInput,
        AdditionalNumberInput
    }
}
