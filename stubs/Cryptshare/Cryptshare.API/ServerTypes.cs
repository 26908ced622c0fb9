// Stand-in for the Cryptshare .NET client (Cryptshare.API), written for this project.
// Answers of the server as the client hands them out.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cryptshare.API
{
    /// <summary>QUICK connection between two users. The default value (0) is Established.</summary>
    public enum QuickConnectionState
    {
        Established = 0,
        Unconfirmed,
        Undefined,
    }

    /// <summary>QUICK mode of the policy; 0 means QUICK is off.</summary>
    public enum QuickMode
    {
        Off = 0,
        Optional,
        Mandatory,
    }

    public enum EmailFormat
    {
        HTML = 0,
        PlainText,
    }

    /// <summary>How far the client may change a setting given by the server: 0 editable, 1 enforced, 2 forbidden.</summary>
    public enum AddonOptionRestriction
    {
        None = 0,
        Enforced,
        Forbidden,
    }

    public enum AddonOptionType
    {
        String,
        Boolean,
        Integer,
    }

    public enum ServerLogLevel
    {
        Off,
        Trace,
        Debug,
        Info,
        Warn,
        Error,
    }

    /// <summary>The server's transfer policy for a sender and a list of recipients.</summary>
    public class Policy
    {
        internal Policy() { }
        public bool UseSmsGateway { get; internal set; }
        public bool UseSmsGatewayChangeable { get; internal set; }
        public bool UseSmsGatewayVisible { get; internal set; }
        public bool NumberMandatoryForAllRecipients { get; internal set; }
        public bool ForceConfidentialMessage { get; internal set; }
        public bool AllowConfidentialMessage { get; internal set; }
        public bool AllowConfidentialMessageVisible { get; internal set; }
        public bool EncryptedSubject { get; internal set; }
        public bool EncryptedSubjectChangeable { get; internal set; }
        public bool EncryptedSubjectVisible { get; internal set; }
        public bool DownloadNotification { get; internal set; }
        public bool DownloadNotificationChangeable { get; internal set; }
        public bool DownloadNotificationVisible { get; internal set; }
        public bool ShowFilenames { get; internal set; }
        public bool ShowFilenamesChangeable { get; internal set; }
        public bool ShowFilenamesVisible { get; internal set; }
        public bool ShowZipContent { get; internal set; }
        public bool ShowZipContentChangeable { get; internal set; }
        public bool ShowZipContentVisible { get; internal set; }
        public int StorageDuration { get; internal set; }
        public bool StorageDurationChangeable { get; internal set; }
        public bool StorageDurationVisible { get; internal set; }
        public string RecipientLanguage { get; internal set; }
        public bool RecipientLanguageChangeable { get; internal set; }
        public bool RecipientLanguageVisible { get; internal set; }
        public bool PasswordModeVisible { get; internal set; }
        public string ClassificationLabel { get; internal set; }
        public string DescriptionText { get; internal set; }
        public bool ShowInfoText { get; internal set; }
        public int ColorId { get; internal set; }
        public bool SkipTransferDialog { get; internal set; }
        /// <summary>Largest transfer in MB.</summary>
        public int TransferLimit { get; internal set; }
        public ICollection<string> FailedEmailAddresses { get; internal set; }
        public bool AllowCustomRecipientMessage { get; internal set; }
        public bool QuickModeChangeable { get; internal set; }
        public QuickMode QuickMode { get; internal set; }
        public ICollection<PasswordMode> AllowedStandardPasswordModes { get; internal set; }
        public ICollection<PasswordMode> AllowedQuickPasswordModes { get; internal set; }
        public bool IsVerificationQuickEnabled { get; internal set; }
    }

    public class PasswordPolicy
    {
        internal PasswordPolicy() { }
        public int MinimumLength { get; internal set; }
    }

    public class PasswordCheckResult
    {
        internal PasswordCheckResult() { }
        public bool Passed { get; internal set; }
        /// <summary>The rules of the password policy that the password breaks.</summary>
        public ICollection<string> FailedRules { get; internal set; } = new List<string>();

        public override string ToString() => Passed ? "passed" : "failed: " + string.Join(", ", FailedRules);
    }

    public class LicenseInfo
    {
        public LicenseInfo(string serverLicenseOwner, DateTime? serverLicenseExpiration, bool serverLicenseValid, string productName, DateTime? productLicenseExpiration, bool productLicenseValid)
        {
            ProductLicenseValid = productLicenseValid;
        }

        public bool ProductLicenseValid { get; }
    }

    public class ServerData
    {
        internal ServerData() { }
        /// <summary>Time zone id of the server (IANA or Windows id, as the server's system names it).</summary>
        public string ServerTimeZone { get; internal set; }
    }

    public class TermsOfUse
    {
        internal TermsOfUse() { }
        public IDictionary<CultureInfo, string> TextByLanguage { get; internal set; } = new Dictionary<CultureInfo, string>();
        public DateTime LastChanged { get; internal set; }
    }

    public class LanguagePack
    {
        internal LanguagePack() { }
        public CultureInfo Language { get; internal set; }
        public DateTime LastUpdate { get; internal set; }
        public string Version { get; internal set; }
    }

    /// <summary>A value for a placeholder of an e-mail template: one text, or a list.</summary>
    public class TemplateReplacement
    {
        public TemplateReplacement(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public TemplateReplacement(string name, List<string> values)
        {
            Name = name;
            Values = values;
        }

        internal string Name { get; }
        internal string Value { get; }
        internal List<string> Values { get; }
    }

    public class CheckVerificationResult
    {
        internal CheckVerificationResult() { }
        /// <summary>QUICK is active for the user on another client, so this client needs an activation code.</summary>
        public bool ActivationRequired { get; internal set; }
        /// <summary>The server has verified this client for its user.</summary>
        public bool Verified { get; internal set; }
        /// <summary>For the recovery of QUICK: the user's clients with QUICK, the administrator's contact per language, the length of a recovery code.</summary>
        public ICollection<ClientInformation> ClientInformation { get; internal set; }
        public IDictionary<CultureInfo, string> AdminContactDetails { get; internal set; }
        public int RecoveryCodeLength { get; internal set; }
    }

    public class RecipientQuickState
    {
        internal RecipientQuickState() { }
        public QuickConnectionState QuickConnectionState { get; internal set; }
        /// <summary>The transfer was sent to this client's user.</summary>
        public bool QuickConnectionMatching { get; internal set; }
    }

    public class ClientInformation
    {
        internal ClientInformation() { }
        public string Name { get; internal set; }
        public string Version { get; internal set; }
        public string LastIpAddress { get; internal set; }
        public string Platform { get; internal set; }
        public DateTime LastUse { get; internal set; }
    }

    /// <summary>A client setting given by the server (value, restriction, type).</summary>
    public class AddonOption
    {
        internal AddonOption() { }
        public string Value { get; internal set; }
        public AddonOptionRestriction Restriction { get; internal set; }
        public AddonOptionType Type { get; internal set; }
    }

    public class LoggingSettings
    {
        internal LoggingSettings() { }
        public bool LogToServer { get; internal set; }
        public ServerLogLevel Level { get; internal set; }
    }

    public class LogEntry
    {
        public LogEntry(ServerLogLevel level, string message)
        {
            Level = level;
            Message = message;
        }

        internal ServerLogLevel Level { get; }
        internal string Message { get; }
    }
}
