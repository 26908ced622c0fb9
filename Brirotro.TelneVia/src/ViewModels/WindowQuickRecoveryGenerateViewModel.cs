using System;
using System.Collections.ObjectModel;
using System.Linq;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models;
using Brirotro.TelneVia.Models.Main.DataObjects;

namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// View model of the window that generates a QUICK recovery code on this client for another client of the user.
    /// </summary>
    public class WindowQuickRecoveryGenerateViewModel : ModelBase
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        private AccountSettingsObj _selectedAccount;
        private bool _userIsAbleToCreateRecoveryCode;
        private string _recoveryCode;

        public WindowQuickRecoveryGenerateViewModel(ObservableCollection<AccountSettingsObj> accounts)
        {
            Accounts = accounts;
            _selectedAccount = accounts.FirstOrDefault();
        }

        public ObservableCollection<AccountSettingsObj> Accounts { get; }

        public AccountSettingsObj SelectedAccount
        {
            get { return _selectedAccount; }
            set
            {
                _selectedAccount = value;
                RecoveryCode = null;
                OnPropertyChanged("SelectedAccount");
            }
        }

        /// <summary>
        /// Whether QUICK is active for the selected account on this client, so that it can hand out a recovery code.
        /// </summary>
        public bool UserIsAbleToCreateRecoveryCode
        {
            get { return _userIsAbleToCreateRecoveryCode; }
            private set
            {
                _userIsAbleToCreateRecoveryCode = value;
                OnPropertyChanged("UserIsAbleToCreateRecoveryCode");
            }
        }

        /// <summary>
        /// The recovery code generated last.
        /// </summary>
        public string RecoveryCode
        {
            get { return _recoveryCode; }
            private set
            {
                _recoveryCode = value;
                OnPropertyChanged("RecoveryCode");
            }
        }

        /// <summary>
        /// Checks on the server whether QUICK is enabled for the selected account and activated on this client.
        /// </summary>
        public void CheckIfClientIsRecoverable(object parameter)
        {
            try
            {
                var client = ControllerServerIOStatic.GenerateClient(SelectedAccount);
                UserIsAbleToCreateRecoveryCode = client != null
                    && client.RequestPolicy(new string[0]).IsVerificationQuickEnabled
                    && !ControllerServerIOStatic.GetVerificationState(client).ActivationRequired;
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to check whether this client can generate a QUICK recovery code.");
                UserIsAbleToCreateRecoveryCode = false;
            }
        }

        /// <summary>
        /// Requests a recovery code for the selected account from the server.
        /// </summary>
        public void RequestAndShowRecoveryCode(object parameter)
        {
            try
            {
                RecoveryCode = ControllerServerIOStatic.GenerateQuickRecoveryCode(ControllerServerIOStatic.GenerateClient(SelectedAccount));
            }
            catch (Exception ex)
            {
                ControllerExceptionsStatic.ProcessException(ex);
            }
        }
    }
}
