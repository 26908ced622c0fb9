namespace Brirotro.TelneVia.Controllers.Main
{
    /// <summary>
    /// The log levels of the add-in; the number is the server's client setting "logLevel" (0 = no logging).
    /// </summary>
    public enum CryptshareLogLevel
    {
        Off,
        Trace,
        Debug,
        Info,
        Warn,
        Error
    }
}
