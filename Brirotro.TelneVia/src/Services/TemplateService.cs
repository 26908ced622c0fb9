/*
 * Fetches the server-rendered transfer revocation mail template for an upload. The tracking id in
 * the replacement object is used to find the upload, its sender address and the matching
 * configured account. That account's client then requests the template for a single recipient
 * group made up of that sender.
 */
namespace Brirotro.TelneVia.Services {
    using Cryptshare.API;
    using EmailTemplates.TransferRevocation;
    using Models.Main;
    using Models.Main.DataObjects;
    using Models.TrasnferManager;
    using Models.TrasnferManager.dataobjects;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Utils;

    internal class TemplateService {
        private readonly ICryptshareService _cryptshareService;

        public TemplateService(ICryptshareService cryptshareService) {
            _cryptshareService = cryptshareService;
        }

        /// <summary>
        /// The default email format is the enum's default value.
        /// </summary>
        public string RequestTransferRevocationTemplate(TransferRevocationReplacement replacement, CultureInfo language, EmailFormat emailFormat = default(EmailFormat)) {
            Args.AsRequired(replacement, nameof(replacement));
            Args.AsRequired(language, nameof(language));

            // Uploads without a tracking id are skipped. If no upload matches, the address is null
            // and the check below rejects it.
            var senderEmailAddress = DynamicDataModelTransferManagerList.Instance.ListOfUploads.FirstOrDefault(upload => upload.TrackingId != null && upload.TrackingId.Equals(replacement.TrackingId))?.SenderSmtpAddress;
            // The lookup runs before the address is checked, but with a null address Equals
            // returns false, so the lookup simply finds nothing.
            AccountSettingsObj senderAccount = PersistentDataModelUserSettings.Instance.UserAccounts.FirstOrDefault(userAccount => userAccount.EMailAddress.Equals(senderEmailAddress, System.StringComparison.OrdinalIgnoreCase));

            Args.AsRequiredAndNotEmpty(senderEmailAddress, "senderEmailAddress");
            Args.AsRequired(senderAccount, "senderAccount");

            var client = _cryptshareService.GetClient(senderAccount);

            // The only recipient group contains only the sender address, and it maps to the
            // caller's replacements.
            ISet<string> receiver = new HashSet<string> { senderEmailAddress };
            IDictionary<ICollection<string>, ICollection<TemplateReplacement>> replacements = new Dictionary<ICollection<string>, ICollection<TemplateReplacement>>() {
                {receiver, replacement.Replacements}
            };

            // With one recipient group requested, First() takes that group's rendered template
            // text. An empty result from the client would throw here.
            return client.RequestEmailTemplate(TransferRevocationReplacement.TemplateIdentifier, replacements, language, emailFormat).First().Value;
        }

    }
}
