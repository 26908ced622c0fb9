using System.Collections.Generic;
using Cryptshare.API;
using Brirotro.TelneVia.Models.Main.DataObjects;

namespace Brirotro.TelneVia.Models.Main
{
    /// <summary>
    /// Constants: default server settings, texts per culture and the names of the confidential message.
    /// </summary>
    public static class ConstantsModel
    {
        /// <summary>
        /// Default values of the client settings that the Cryptshare server may give; fresh objects on every call,
        /// because the accounts change their own copies.
        /// </summary>
        public static Dictionary<string, ServerOptionValue> SERVER_SETTINGS_DEFAULT_VALUES
        {
            get
            {
                return new Dictionary<string, ServerOptionValue>
                {
                    { "automaticVerificationTimespan", DefaultValue(AddonOptionType.Integer, "30") },
                    { "showPaperclipHint", DefaultValue(AddonOptionType.Boolean, "true") },
                    { "showTermsOfUse", DefaultValue(AddonOptionType.Boolean, "false") },
                    { "storePasswords", DefaultValue(AddonOptionType.Boolean, "true") },
                    { "uiLanguagePreset", DefaultValue(AddonOptionType.String, "en-GB") },
                    { "recipientLanguagePreset", DefaultValue(AddonOptionType.String, "en-GB") },
                    { "logLevel", DefaultValue(AddonOptionType.Integer, "0") },
                    { "uploadHistoryGracePeriod", DefaultValue(AddonOptionType.Integer, "30") },
                    { "keepIncomingAttachmentSizeMax", DefaultValue(AddonOptionType.Integer, "-1") },
                    { "keepIncomingAttachmentSizePrompt", DefaultValue(AddonOptionType.Integer, "-1") },
                    { "keepOutgoingAttachmentSizeMax", DefaultValue(AddonOptionType.Integer, "-1") },
                    { "keepOutgoingAttachmentSizePrompt", DefaultValue(AddonOptionType.Integer, "-1") },
                    { "allowSettingsFromPropertyFiles", DefaultValue(AddonOptionType.Boolean, "false") },
                    { "forceCryptshareAttachmentSizeMin", DefaultValue(AddonOptionType.Integer, "-1") }
                };
            }
        }

        private static ServerOptionValue DefaultValue(AddonOptionType type, string value)
        {
            return new ServerOptionValue { Restriction = AddonOptionRestriction.None, Type = type, Value = value };
        }

        /// <summary>
        /// File names of the confidential message inside a transfer.
        /// </summary>
        public static readonly IEnumerable<string> CONFIDENTIAL_MESSAGE_NAMING = new[] { "encrypted_message.eml" };

        public static readonly IReadOnlyDictionary<string, string> TRANSLATION_ENCRYPTED_SUBJECT = new Dictionary<string, string>
        {
            { "en-GB", "Confidential message" }
        };

        public static readonly IReadOnlyDictionary<string, string> TRANSLATION_SENT_ITEM_HIDE_ENCRYPTED_MESSAGE = new Dictionary<string, string>
        {
            { "en-GB", "The content of this message was sent as a confidential message with Cryptshare." }
        };

        public static readonly IReadOnlyDictionary<string, string> TRANSLATION_MORE_ITEMS_IN_NOTIFICATION_EMAIL = new Dictionary<string, string>
        {
            { "en-GB", "more elements ..." }
        };

        public static readonly IReadOnlyDictionary<string, string> TRANSLATION_RESPONSE_SUBJECT = new Dictionary<string, string>
        {
            { "en-GB", "Please reply with Cryptshare" }
        };

        /// <summary>
        /// {0} sender name, {1} upload link, {2} sender address.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> TRANSLATION_RESPONSE_TEMPLATE = new Dictionary<string, string>
        {
            { "en-GB", "<p>{0} ({2}) asks you to reply with Cryptshare:</p><p><a href=\"{1}\">{1}</a></p>" }
        };
    }
}
