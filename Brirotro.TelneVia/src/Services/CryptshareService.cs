namespace Brirotro.TelneVia.Services {
    using Controllers.Main;
    using Cryptshare.API;
    using Models.Main;
    using Models.Main.DataObjects;

    /// <summary>
    /// Hands out the client that <see cref="ControllerServerIOStatic.GenerateClient(AccountSettingsObj)"/> builds for an account.
    /// </summary>
    internal class CryptshareService : ICryptshareService {
        public Client GetClient(AccountSettingsObj accountSettings) {
            return ControllerServerIOStatic.GenerateClient(accountSettings);
        }
    }
}
