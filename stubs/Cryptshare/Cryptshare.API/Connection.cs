// Stand-in for the Cryptshare .NET client (Cryptshare.API), written for this project.
using Cryptshare.API.Generic.Const;

namespace Cryptshare.API
{
    /// <summary>Address of a Cryptshare server.</summary>
    public class WebServiceUri
    {
        public WebServiceUri(string serverUrl)
        {
            ServerUrl = serverUrl;
            ClientServiceUrl = serverUrl.TrimEnd('/') + Wire.ServicePath;
        }

        internal string ServerUrl { get; }

        /// <summary>The endpoint of the client service; a GET on it answers 200 when the server runs.</summary>
        public string ClientServiceUrl { get; }
    }

    /// <summary>A server address plus the identity of the product that connects.</summary>
    public class CryptshareConnection
    {
        public CryptshareConnection(WebServiceUri serviceUri, string productId, string productKey, string productVersion, int apiLevel)
        {
            ServiceUri = serviceUri;
            ProductId = productId;
            ProductKey = productKey;
            ProductVersion = productVersion;
            ApiLevel = apiLevel;
        }

        internal WebServiceUri ServiceUri { get; }
        internal string ProductId { get; }
        internal string ProductKey { get; }
        internal string ProductVersion { get; }
        internal int ApiLevel { get; }
    }

    /// <summary>Scope of the client store (kept for the signatures; the stand-in store is a plain file).</summary>
    public enum ProtectionScope
    {
        CurrentUser,
        Machine,
    }
}
