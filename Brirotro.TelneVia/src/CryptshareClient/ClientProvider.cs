/*
 * Builds a new Cryptshare API client on every Get call from the sender address, connection and
 * store path.
 */
using Cryptshare.API;

namespace Brirotro.TelneVia.CryptshareClient
{

    //To Mock the client for testing
    internal class ClientProvider : IClientProvider
    {
        public IClient Get(string userEmailAddress, CryptshareConnection connection, string storePath)
        {
            return new Client(userEmailAddress, connection, storePath);
        }
    }
}
