namespace Brirotro.TelneVia.Models.Main
{
    /// <summary>
    /// The server-side settings of the accounts.
    /// </summary>
    public interface IServerSettingsService
    {
        T GetDictValue<T>(string smtpAddress, string key);
    }
}
