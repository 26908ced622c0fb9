/*
 * Builds and shows a reply draft that asks the sender of a selected mail to upload files.
 * ShowRequestResponseMail refreshes an ItemContextService, creates a blank note in the Drafts
 * folder through the Redemption session, and passes it to CreateRequestResponseNotification to
 * fill in recipient, subject and HTML body. Subject and body template are read from translation
 * dictionaries by the culture name, and the body falls back to the bare upload URL when no
 * template text comes back.
 */
namespace Brirotro.TelneVia.Services {
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Redemption;
    using Utils;
    using Custom.Redemption;
    using Models.Main;
    using Custom.Helpers;
    using static Redemption.RDOMail;

    internal class CreateNotificationMailService {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Any exception from validation, the context refresh, draft creation or display is logged
        /// and swallowed, so callers get no signal on failure, and a draft that was already added
        /// may remain.
        /// </summary>
        internal void ShowRequestResponseMail(ItemContextService itemContextService) {
            _logger.Info("Trying to show the 'Request Response' email...");

            try {
                Args.AsRequired(itemContextService, nameof(itemContextService));

                // Ensure the most current data
                itemContextService.UpdateInformation();

                var draftsFolder = RedemptionHelper.GetRDOSession().GetDefaultFolder(rdoDefaultFolders.olFolderDrafts);

                RDOItems allDraftItems = draftsFolder.Items;
                // The item is created in the Drafts folder so that it can be shown as an editable,
                // unsent message.
                var responseRequestMail = allDraftItems.Add("IPM.Note");
                CreateRequestResponseNotification(ref responseRequestMail, itemContextService);
                responseRequestMail.Display();

            } catch (Exception ex) {
                _logger.Error(ex, "Due to an error, it is not possible to show the 'Request Response' email to the user!");
            }
        }

        internal void CreateRequestResponseNotification(ref RDOMail rdoMail, ItemContextService itemContextService) {
            _logger.Info("Creating 'Request Response' email...");

            // Roles are swapped for the reply: the selected mail's recipient becomes the sender
            // here, and the selected mail's sender becomes the To address.
            var serverUrl = itemContextService.ServerUri;
            var senderName = itemContextService.FullName;
            var senderSmtp = itemContextService.RecipientSmtpAddress;
            var recipientSmtp = itemContextService.SenderSmtpAddress;
            var culture = itemContextService.CultureInfo;

            Args.AsRequired(serverUrl, "serverUrl");
            Args.AsRequiredAndNotEmpty(senderName, "senderName");
            Args.AsRequiredAndNotEmpty(recipientSmtp, "recipientSmtp");
            Args.AsRequired(rdoMail, nameof(rdoMail));

            _logger.Trace($"Server Url: {serverUrl}");
            _logger.Trace("Sender SMTP: " + senderSmtp);
            _logger.Trace("Recipient SMTP: " + recipientSmtp);
            _logger.Trace($"Used culture: {culture}");

            // The upload link carries to set to the local account address and from set to the
            // address that will receive this mail.
            serverUrl = serverUrl.Append("upload");
            serverUrl = serverUrl.AddParameter("to", senderSmtp);
            serverUrl = serverUrl.AddParameter("from", recipientSmtp);

            // Create and set properties for the RDOMail object
            rdoMail.To = recipientSmtp;
            // The culture name is the dictionary key, so a culture with no entry yields an empty
            // subject instead of an error.
            rdoMail.Subject = GetTranslationsFromConstantModel(ConstantsModel.TRANSLATION_RESPONSE_SUBJECT, culture.TextInfo.CultureName);
            // Template placeholders are filled in this order: {0} sender name, {1} upload URL, {2}
            // sender SMTP address.
            var htmlBody = string.Format(GetTranslationsFromConstantModel(ConstantsModel.TRANSLATION_RESPONSE_TEMPLATE, culture.TextInfo.CultureName), senderName, serverUrl, senderSmtp);
            // If the template is missing, the lookup returns "" and string.Format("") returns "",
            // so the body becomes just the upload URL.
            rdoMail.HTMLBody = string.IsNullOrEmpty(htmlBody) ? serverUrl.OriginalString : htmlBody;
        }

        /// <summary>
        /// Only a missing key is caught and logged; the method then returns an empty string.
        /// </summary>
        private string GetTranslationsFromConstantModel(IReadOnlyDictionary<string, string> resource, string key) {
            _logger.Debug("Extracting translation out of resources...");

            Args.AsRequiredAndNotEmpty(key, nameof(key));
            Args.AsRequired(resource, nameof(resource));

            var result = string.Empty;
            try {
                result = resource[key];
            } catch (KeyNotFoundException ex) {
                _logger.Warn(ex, $"The key '{key}' could not be found in the resource.");
            }

            return result;
        }
    }
}
