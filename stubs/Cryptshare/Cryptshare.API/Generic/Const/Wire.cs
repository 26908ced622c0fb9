// Stand-in for the Cryptshare .NET client (Cryptshare.API), written for this project.
// Names of the private HTTP protocol between this client and the server stand-in (CryptshareServer).
namespace Cryptshare.API.Generic.Const
{
    internal static class Wire
    {
        internal const string ServicePath = "/service/client";
        internal const string ClientIdHeader = "X-CS-ClientId";
        internal const string EmailHeader = "X-CS-Email";
        internal const string TokenHeader = "X-CS-VerificationToken";
        internal const string ProductKeyHeader = "X-CS-ProductKey";
        internal const string ClientVersionHeader = "X-CS-ClientVersion";
        internal const int ChunkSize = 256 * 1024;
        /// <summary>Error code of a client-side failure (no answer from the server).</summary>
        internal const int NoConnection = -1;
        /// <summary>Error code of an unreadable client store.</summary>
        internal const int InvalidStore = 60;
    }
}
