using System;
using System.Windows;
using Cryptshare.API;
using NLog;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Custom.TransferManager.Download;
using Brirotro.TelneVia.Models;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;

namespace Brirotro.TelneVia.ViewModels
{
    /// <summary>
    /// View model of a download in the download manager: starts the download (QUICK or password) and drives
    /// the hint, QUICK and activation code views of its DownloadProgressItem.
    /// </summary>
    public class DownloadProgressItemViewModel : ModelBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly DownloadProgressItem _downloadProgressItem;
        private string _infoErrorHint;
        private Visibility _showErrorHint = Visibility.Collapsed;
        private Visibility _showQuickConfirmationView = Visibility.Collapsed;
        private Visibility _showQuickDataMissingView = Visibility.Collapsed;
        private Visibility _showQuickRecoverySelectView = Visibility.Collapsed;
        private Visibility _showVerificationInputView = Visibility.Collapsed;
        private Visibility _showVerificationView = Visibility.Collapsed;

        public DownloadProgressItemViewModel(TransferDownloadInfoObj transferDownloadInfoObj, DownloadProgressItem downloadProgressItem)
        {
            TransferDownloadInfoObj = transferDownloadInfoObj;
            _downloadProgressItem = downloadProgressItem;
        }

        public TransferDownloadInfoObj TransferDownloadInfoObj { get; }

        public string InfoErrorHint
        {
            get { return _infoErrorHint; }
            set
            {
                _infoErrorHint = value;
                OnPropertyChanged("InfoErrorHint");
            }
        }

        public Visibility ShowErrorHint
        {
            get { return _showErrorHint; }
            set
            {
                _showErrorHint = value;
                OnPropertyChanged("ShowErrorHint");
            }
        }

        /// <summary>
        /// Asks whether QUICK shall be used with the sender from now on (DownloadQuickConfirmation).
        /// </summary>
        public Visibility ShowQuickConfirmationView
        {
            get { return _showQuickConfirmationView; }
            set
            {
                _showQuickConfirmationView = value;
                OnPropertyChanged("ShowQuickConfirmationView");
            }
        }

        /// <summary>
        /// QUICK is active for the user on another client and this client lacks it (DownloadQuickDataMissing).
        /// </summary>
        public Visibility ShowQuickDataMissingView
        {
            get { return _showQuickDataMissingView; }
            set
            {
                _showQuickDataMissingView = value;
                OnPropertyChanged("ShowQuickDataMissingView");
            }
        }

        /// <summary>
        /// Recover QUICK with an activation code (0) or reset it (1) (DownloadQuickRecoverySelect).
        /// </summary>
        public Visibility ShowQuickRecoverySelectView
        {
            get { return _showQuickRecoverySelectView; }
            set
            {
                _showQuickRecoverySelectView = value;
                OnPropertyChanged("ShowQuickRecoverySelectView");
            }
        }

        /// <summary>
        /// Input of the QUICK activation code made on the other client (DownloadVerificationInputView).
        /// </summary>
        public Visibility ShowVerificationInputView
        {
            get { return _showVerificationInputView; }
            set
            {
                _showVerificationInputView = value;
                OnPropertyChanged("ShowVerificationInputView");
            }
        }

        /// <summary>
        /// Shown while the QUICK state of the transfer is checked (DownloadVerificationView).
        /// </summary>
        public Visibility ShowVerificationView
        {
            get { return _showVerificationView; }
            set
            {
                _showVerificationView = value;
                OnPropertyChanged("ShowVerificationView");
            }
        }

        public Client GetClient()
        {
            return TransferDownloadInfoObj.GetClient();
        }

        /// <summary>
        /// Starts the download: a QUICK transfer that this client may fetch with its verification token goes straight to
        /// the file information, a link that carries its password too; otherwise the password is asked.
        /// </summary>
        public async void CheckDownloadPrerequisites(Client client)
        {
            var transfer = TransferDownloadInfoObj;
            if (transfer.InProgress)
            {
                return;
            }

            ShowErrorHint = Visibility.Collapsed;

            if (transfer.IsQuickTransfer && client != null)
            {
                ShowVerificationView = Visibility.Visible;
                try
                {
                    if (ControllerServerIOStatic.GetVerificationState(client).ActivationRequired)
                    {
                        ShowQuickDataMissingView = Visibility.Visible;
                        return;
                    }

                    transfer.QuickState = ControllerServerIOStatic.RequestRecipientQuickState(client, transfer.TransferMetaId);
                    if (transfer.QuickState.QuickConnectionState == QuickConnectionState.Established
                        && await ControllerDownloadManagerStatic.TransferIsQuickAccessible(new Uri(transfer.RequestUrl), client.VerificationToken))
                    {
                        log.Debug("The transfer is downloaded with QUICK.");
                        transfer.DownloadUrl = transfer.RequestUrl;
                        ControllerDownloadManagerStatic.RequestFileInfosAsync(transfer, _downloadProgressItem);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Failed to check the QUICK state of the transfer; the password is asked.");
                }
                finally
                {
                    ShowVerificationView = Visibility.Collapsed;
                }
            }

            if (!transfer.PasswordBased)
            {
                transfer.DownloadUrl = transfer.RequestUrl;
                ControllerDownloadManagerStatic.RequestFileInfosAsync(transfer, _downloadProgressItem);
                return;
            }

            AskForPassword();
        }

        public void QuickConfirmationCallback(bool result)
        {
            ShowQuickConfirmationView = Visibility.Collapsed;

            if (!result)
            {
                TransferDownloadInfoObj.IsQuickInvitationOutstanding = true;
                return;
            }

            try
            {
                ControllerServerIOStatic.EnableVerificationForQuick(GetClient());
            }
            catch (Exception ex)
            {
                InfoErrorHint = ex.Message;
                ShowErrorHint = Visibility.Visible;
            }
        }

        public void RestartQuickInvitation()
        {
            TransferDownloadInfoObj.IsQuickInvitationOutstanding = false;
            ShowQuickConfirmationView = Visibility.Visible;
        }

        public void AskForRecoveryCallback(bool result)
        {
            ShowQuickDataMissingView = Visibility.Collapsed;

            if (result)
            {
                ShowQuickRecoverySelectView = Visibility.Visible;
            }
            else
            {
                AskForPassword();
            }
        }

        public void QuickRecoverySelectCallback(string selection)
        {
            ShowQuickRecoverySelectView = Visibility.Collapsed;

            if (selection == "0")
            {
                ShowVerificationInputView = Visibility.Visible;
                return;
            }

            try
            {
                ControllerServerIOStatic.ResetQuickState(GetClient());
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Failed to reset QUICK.");
            }

            AskForPassword();
        }

        public void VerificationInputCallback(string activationCode)
        {
            ShowVerificationInputView = Visibility.Collapsed;

            if (string.IsNullOrEmpty(activationCode))
            {
                AskForPassword();
                return;
            }

            var client = GetClient();
            try
            {
                ControllerServerIOStatic.ApplyQuickRecoveryCode(client, activationCode);
            }
            catch (Exception ex)
            {
                InfoErrorHint = ex.Message;
                ShowErrorHint = Visibility.Visible;
                AskForPassword();
                return;
            }

            CheckDownloadPrerequisites(client);
        }

        /// <summary>
        /// Cancels the running download.
        /// </summary>
        public void CancelDownload()
        {
            ControllerDownloadManagerStatic.StopDownload(TransferDownloadInfoObj.ReceivedMessageEntryID);
        }

        private void AskForPassword()
        {
            _downloadProgressItem.downloadImportSetting.Visibility = Visibility.Collapsed;
            _downloadProgressItem.downloadPasswordInput.Visibility = Visibility.Visible;
            _downloadProgressItem.Expander.IsExpanded = true;
        }
    }
}
