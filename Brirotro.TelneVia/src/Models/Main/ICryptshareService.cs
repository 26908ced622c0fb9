using Brirotro.TelneVia.Models.Main.DataObjects;
using Cryptshare.API;

namespace Brirotro.TelneVia.Models.Main
{
    /// <summary>
    /// Hands out the Cryptshare client of an account.
    /// </summary>
    public interface ICryptshareService
    {
        Client GetClient(AccountSettingsObj accountSettings);
    }
}
