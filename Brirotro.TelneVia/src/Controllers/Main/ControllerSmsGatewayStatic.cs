using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using NLog;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Custom.Password;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SMS.dataobjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Views.AttachmentManager;

namespace Brirotro.TelneVia.Controllers.Main
{
    /// <summary>
    /// Sends the password of a transfer by SMS: one message per chosen telephone number of each recipient, through the
    /// SMS gateway of the Cryptshare server (the policy of the server switches the gateway on).
    /// </summary>
    internal static class ControllerSmsGatewayStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sends the SMS messages of an uploaded transfer.
        /// </summary>
        /// <returns>The messages the gateway did not accept.</returns>
        public static List<SmsErrorResultObj> InitiateSmsSending(TransferUploadInfoObj transUplInfObj, AccountSettingsObj accSettingsObj, WPFSubpaneHost wpfSubpaneHost, TransferSettingsObj transSettingsObj)
        {
            log.Info("Sending the transfer password by SMS...");
            var errorResults = new List<SmsErrorResultObj>();

            string password = string.IsNullOrEmpty(transUplInfObj.TransferPassword)
                ? null
                : EncryptionHelper.DecryptMessage(transUplInfObj.TransferPassword, EncryptionHelper.GenerateHashWithSalt(DynamicDataModelTransferManagerList.Instance.AlphaNumericSequence, "SALT_PLACEHOLDER"));

            foreach (RecipientAddressBookEntryWrapperObj recipient in transUplInfObj.RecipientListAddressBookEntries.Where(x => x.IsSelected))
            {
                string displayName = string.IsNullOrWhiteSpace(recipient.FirstName + recipient.Name) ? recipient.SmtpAddress : (recipient.FirstName + " " + recipient.Name).Trim();
                foreach (string number in recipient.SelectedTelephoneNumbers)
                {
                    var message = new SmsGatewayMessageObj(accSettingsObj.FullName, accSettingsObj.SenderPhone, transUplInfObj.SenderSmtpAddress,
                        recipient.SmtpAddress, ControllerViewNumberSelection.EscapeForbiddenCharactersInNumber(number), transSettingsObj.DateRetentionPeriod.ToShortDateString(),
                        transUplInfObj.TrackingId, recipient.TransferID, accSettingsObj.ServerUrl, transUplInfObj.Subject, password);

                    SmsErrorResultObj errorResult = SendSms(accSettingsObj.ServerUrl, message, displayName);
                    if (errorResult != null)
                    {
                        errorResults.Add(errorResult);
                    }
                }
            }

            log.Info($"SMS sending finished, {errorResults.Count} message(s) not accepted.");
            return errorResults;
        }

        /// <summary>
        /// Hands one message to the SMS gateway of the server.
        /// </summary>
        /// <returns>null when the gateway accepted the message, else its answer.</returns>
        internal static SmsErrorResultObj SendSms(string serverUrl, SmsGatewayMessageObj message, string displayName)
        {
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    webClient.UploadString(serverUrl.TrimEnd('/') + "/smsgateway", JsonConvert.SerializeObject(message));
                }
                log.Debug("SMS to " + message.RecipientNumber + " sent.");
                return null;
            }
            catch (WebException ex)
            {
                log.Warn(ex, "The SMS to " + message.RecipientNumber + " could not be sent.");
                string result = ex.Response is HttpWebResponse response ? ((int)response.StatusCode).ToString() + " " + response.StatusDescription : ex.Status.ToString();
                return new SmsErrorResultObj(displayName, message.RecipientNumber, result, ex.Message);
            }
        }
    }
}
