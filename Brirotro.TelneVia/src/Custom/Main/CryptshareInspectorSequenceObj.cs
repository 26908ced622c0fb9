using System;
using Cryptshare.API;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models.EmailClassification.DataObjects;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Views.AttachmentManager;

namespace Brirotro.TelneVia.Custom.Main
{
    /// <summary>
    /// The background part of 'SendWithCryptshare' for a compose window: checks that the server is reachable and that it
    /// has verified this client; an unverified sender gets a verification code by e-mail, which the user enters in the Attachment-Manager.
    /// </summary>
    public class CryptshareInspectorSequenceObj : IDisposable
    {
        private readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly AccountSettingsObj _accSetObj;
        private readonly WPFSubpaneHost _wpfSubPaneHost;
        private Client _client;

        public CryptshareInspectorSequenceObj(AccountSettingsObj accSetObj, WPFSubpaneHost wpfSubPaneHost, int port = 80, int timeout = 15000)
        {
            log.Trace("Starting CryptshareInspectorSequenceObj...");
            _accSetObj = accSetObj;
            _wpfSubPaneHost = wpfSubPaneHost;

            if (!ControllerServerIOStatic.CheckServerAvailabilitySync(accSetObj.ServerUrl, port, timeout, accSetObj).Result)
            {
                log.Warn("Server " + accSetObj.ServerUrl + " is not available, the client verification is skipped.");
                return;
            }

            _client = ControllerServerIOStatic.GenerateClient(accSetObj);
            CheckClientVerification();
        }

        private void CheckClientVerification()
        {
            log.Info("Checking client verification...");
            CheckVerificationResult verification = ControllerServerIOStatic.GetVerificationState(_client);
            _wpfSubPaneHost.DynamicModelAttachmentManager.RecoveryInformation = new QuickRecoveryInformation(verification.ClientInformation, verification.AdminContactDetails, verification.RecoveryCodeLength);
            _wpfSubPaneHost.DynamicModelAttachmentManager.IsVerificationQuickEnabled = _client.RequestPolicy(new string[0]).IsVerificationQuickEnabled;
            if (!verification.Verified)
            {
                log.Info("Client is not verified, requesting a verification code for the sender...");
                _client.RequestSenderVerification();
            }
            _wpfSubPaneHost.Dispatcher.Invoke(new Action(() => _wpfSubPaneHost.IsClientVerified = verification.Verified));
        }

        /// <summary>
        /// Confirms the verification code that the sender got by e-mail.
        /// </summary>
        public void StoreCryptshareVerification(string vericode)
        {
            log.Info("Storing verification code...");
            try
            {
                ControllerServerIOStatic.GenerateClient(_accSetObj).ConfirmSenderVerification(vericode);
                _wpfSubPaneHost.IsClientVerified = true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to store verification code!");
                ControllerExceptionsStatic.ProcessException(ex);
            }
        }

        public void Dispose()
        {
            _client?.Close();
            _client = null;
        }
    }
}
