using System;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom.CircularProgressBar;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Views.QuickRecovery;

namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// View model of the recovery code input: a code of the expected length is applied on the server at once.
    /// </summary>
    public class RecoveryTokenInputViewModel
    {
        public enum States
        {
            Info,
            Success,
            Error
        }

        private static Logger log = LogManager.GetCurrentClassLogger();
        private readonly AccountSettingsObj _accountSettingsObj;
        private readonly ViewRecoveryTokenInput _view;

        public RecoveryTokenInputViewModel(int recoveryCodeLength, AccountSettingsObj accountSettingsObj, ViewRecoveryTokenInput view)
        {
            RecoveryCodeLength = recoveryCodeLength;
            _accountSettingsObj = accountSettingsObj;
            _view = view;
        }

        public int RecoveryCodeLength { get; }

        public void SetState(States state)
        {
            switch (state)
            {
                case States.Success:
                    _view.circProBar.SetState(CircularProgressBarSmallRefactored.CircleProgressBarStates.Success);
                    break;
                case States.Error:
                    _view.circProBar.SetState(CircularProgressBarSmallRefactored.CircleProgressBarStates.Error);
                    break;
                default:
                    _view.circProBar.SetState(CircularProgressBarSmallRefactored.CircleProgressBarStates.Neutral);
                    break;
            }
        }

        /// <summary>
        /// Applies the recovery code on the server as soon as it has the expected length.
        /// </summary>
        /// <param name="code">The code entered so far.</param>
        public void CheckCodeInput(string code)
        {
            if (string.IsNullOrEmpty(code) || code.Trim().Length != RecoveryCodeLength)
            {
                SetState(States.Info);
                return;
            }

            try
            {
                ControllerServerIOStatic.ApplyQuickRecoveryCode(ControllerServerIOStatic.GenerateClient(_accountSettingsObj), code.Trim());
                log.Info("The QUICK recovery code was applied.");
                SetState(States.Success);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "The QUICK recovery code could not be applied.");
                SetState(States.Error);
            }
        }
    }
}
