namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// The ways of QUICK recovery that the user chooses from; each one has its own pages.
    /// </summary>
    public enum ViewChainStates
    {
        ClientRecovery,
        AdministratorRecovery,
        ScratchRecovery
    }
}
