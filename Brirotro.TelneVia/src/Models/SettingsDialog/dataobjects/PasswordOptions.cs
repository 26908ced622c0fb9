namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// How a transfer is protected.
    /// </summary>
    public enum PasswordOptions
    {
        Generated,
        Own,
        SendWithoutPassword
    }
}
