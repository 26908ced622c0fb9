/*
 * Connects to a Cryptshare web service as the Outlook client, handing the base connection a fixed
 * product key and identifier plus the add-in version.
 */
using Cryptshare.API;
using Brirotro.TelneVia.Custom.Helpers;

namespace Brirotro.TelneVia.Custom.Main
{
    class CS4OutlookConnection : CryptshareConnection
    {
        internal static readonly string PRODUCT_KEY = @"client.Outlook";
        private const string PRODUCT_ID = "YOUR_PRODUCT_ID";

        public CS4OutlookConnection(WebServiceUri cswebserviceuri)
            : base(cswebserviceuri, PRODUCT_ID, PRODUCT_KEY, VersionInfo.Addin, 21) { }
    }
}
