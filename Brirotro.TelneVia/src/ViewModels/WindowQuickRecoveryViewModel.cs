using System.Collections.Generic;
using System.Windows.Controls;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Views.QuickRecovery;
using Brirotro.TelneVia.Windows;
using WpfPageTransitions;

namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// View model of the QUICK recovery dialog: the way of recovery chosen on the first page decides the pages that
    /// follow; OK applies it (a recovery code entered on the pages, or a reset of QUICK).
    /// </summary>
    public class WindowQuickRecoveryViewModel
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        private readonly PageTransition _pageTransition;
        private readonly List<UserControl> _viewChain = new List<UserControl>();
        private readonly ViewRecoveryOptions _viewRecoveryOptions = new ViewRecoveryOptions();
        private readonly ViewClientInformation _viewClientInformation = new ViewClientInformation();
        private readonly ViewClientRecovery _viewClientRecovery = new ViewClientRecovery();
        private readonly ViewAdministratorRecovery _viewAdministratorRecovery = new ViewAdministratorRecovery();
        private readonly ViewRecoveryTokenInput _viewRecoveryTokenInput = new ViewRecoveryTokenInput();
        private readonly ViewScratchRecovery _viewScratchRecovery = new ViewScratchRecovery();
        private int _currentPage;

        public WindowQuickRecoveryViewModel(AccountSettingsObj accountSettingsObj, QuickRecoveryInformation recoveryInformation, PageTransition pageTransition)
        {
            AccountSettingsObj = accountSettingsObj;
            AdminInformation = recoveryInformation?.AdminContactDetails;
            RecoveryCodeLength = recoveryInformation?.RecoveryCodeLength ?? 10;
            _pageTransition = pageTransition;

            _viewChain.Add(_viewRecoveryOptions);
            _pageTransition.ShowPage(_viewRecoveryOptions);
        }

        public AccountSettingsObj AccountSettingsObj { get; }

        /// <summary>
        /// The contact details of the administrator as HTML.
        /// </summary>
        public string AdminInformation { get; }

        public int RecoveryCodeLength { get; }

        /// <summary>
        /// The way of recovery chosen.
        /// </summary>
        public ViewChainStates? ViewChainState { get; private set; }

        /// <summary>
        /// Whether QUICK of the user was reset instead of recovered.
        /// </summary>
        public bool QuickWasReset { get; private set; }

        /// <summary>
        /// Sets the pages that follow the choice of the way of recovery.
        /// </summary>
        public void SetViewChain(ViewChainStates state)
        {
            log.Debug($"Setting the QUICK recovery pages for {state}...");
            ViewChainState = state;
            _viewChain.RemoveRange(1, _viewChain.Count - 1);
            switch (state)
            {
                case ViewChainStates.ClientRecovery:
                    _viewChain.Add(_viewClientInformation);
                    _viewChain.Add(_viewClientRecovery);
                    _viewChain.Add(_viewRecoveryTokenInput);
                    break;
                case ViewChainStates.AdministratorRecovery:
                    _viewChain.Add(_viewAdministratorRecovery);
                    _viewChain.Add(_viewRecoveryTokenInput);
                    break;
                case ViewChainStates.ScratchRecovery:
                    _viewChain.Add(_viewScratchRecovery);
                    break;
            }
        }

        public void NextPage()
        {
            if (_currentPage < _viewChain.Count - 1)
            {
                _currentPage++;
                _pageTransition.ShowPage(_viewChain[_currentPage]);
            }
        }

        public void PreviousPage()
        {
            if (_currentPage > 0)
            {
                _currentPage--;
                _pageTransition.ShowPage(_viewChain[_currentPage]);
            }
        }

        /// <summary>
        /// Closes the dialog: a reset of QUICK is done now and closes with true, a recovery closes with true when the
        /// server no longer asks this client for a recovery code.
        /// </summary>
        public void CloseRecoveryDialogWithResult(WindowQuickRecovery window)
        {
            try
            {
                var client = ControllerServerIOStatic.GenerateClient(AccountSettingsObj);
                if (ViewChainState == ViewChainStates.ScratchRecovery)
                {
                    log.Info("Resetting QUICK...");
                    ControllerServerIOStatic.ResetQuickState(client);
                    QuickWasReset = true;
                    window.DialogResult = true;
                }
                else
                {
                    window.DialogResult = !ControllerServerIOStatic.GetVerificationState(client).ActivationRequired;
                }
            }
            catch (System.Exception ex)
            {
                ControllerExceptionsStatic.ProcessException(ex);
            }
        }
    }
}
