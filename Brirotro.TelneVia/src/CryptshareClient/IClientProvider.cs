using Cryptshare.API;

namespace Brirotro.TelneVia.CryptshareClient
{
    /// <summary>
    /// Opens the Cryptshare client of a user on a server (replaceable for tests).
    /// </summary>
    internal interface IClientProvider
    {
        IClient Get(string userEmailAddress, CryptshareConnection connection, string storePath);
    }
}
