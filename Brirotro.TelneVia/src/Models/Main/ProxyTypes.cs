namespace Brirotro.TelneVia.Models.Main
{
    /// <summary>
    /// How the Cryptshare server is reached.
    /// </summary>
    public enum ProxyTypes
    {
        NoProxy,
        SystemProxy,
        DefinedProxy
    }
}
