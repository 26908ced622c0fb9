// Stand-in for a Cryptshare server, written for this project.
// Settings: defaults below, overridden by a JSON settings file (--settings), overridden by arguments.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CryptshareServer
{
    internal sealed class PasswordRules
    {
        public int MinimumLength { get; set; } = 8;
        public int MaximumLength { get; set; } = 64;
        public bool RequireLetters { get; set; } = true;
        public bool RequireDigits { get; set; } = true;
        public bool RequireSpecialCharacters { get; set; }
    }

    internal sealed class ServerSettings
    {
        public int Port { get; set; } = 8090;
        public string DataFolder { get; set; } = "cryptshare-data";
        /// <summary>Answer of the server time zone request; empty: the time zone of the machine.</summary>
        public string ServerTimeZone { get; set; }
        /// <summary>Lowest client version the compatibility check accepts (product client.outlook only).</summary>
        public string MinimumClientVersion { get; set; } = "5.0.0.0";
        /// <summary>Recipients the policy refuses: full addresses, or domains ("example.org" / "@example.org").</summary>
        public List<string> BlockedRecipients { get; set; } = new List<string>();
        /// <summary>File extensions the pre-processing removes from transfers (".exe").</summary>
        public List<string> BlockedFileExtensions { get; set; } = new List<string>();
        public List<string> Languages { get; set; } = new List<string> { "en-GB", "de-DE" };
        public Dictionary<string, string> TermsOfUse { get; set; } = new Dictionary<string, string>
        {
            ["en"] = "Files sent with this server are deleted when they expire. Do not send files you are not allowed to share.",
            ["de"] = "Über diesen Server versandte Dateien werden nach Ablauf gelöscht. Versenden Sie nur Dateien, die Sie weitergeben dürfen.",
        };
        /// <summary>Contact of the administrator per language (HTML), for the recovery of QUICK.</summary>
        public Dictionary<string, string> AdminContactDetails { get; set; } = new Dictionary<string, string>
        {
            ["en"] = "Ask the administrator of this Cryptshare server for a QUICK recovery code.",
        };
        public DateTime TermsOfUseLastChanged { get; set; } = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public PasswordRules PasswordPolicy { get; set; } = new PasswordRules();
        /// <summary>Policy values by the property names of the client's Policy; merged over the defaults.</summary>
        public Dictionary<string, JToken> Policy { get; set; }
        /// <summary>Client settings: name → {value, restriction (None/Enforced/Forbidden), type (String/Boolean/Integer)}; merged over the defaults.</summary>
        public Dictionary<string, JObject> ClientSettings { get; set; }
        public bool LogToServer { get; set; }
        public string LogLevel { get; set; } = "Info";

        internal static readonly string Usage =
            "CryptshareServer.exe [--settings <file.json>] [--port <n>] [--data <folder>] [--policy <Name>=<value>]... [--password-min-length <n>]";

        internal static ServerSettings Load(string[] args)
        {
            var settings = new ServerSettings();
            int fileIndex = Array.IndexOf(args, "--settings");
            if (fileIndex >= 0)
            {
                var json = File.ReadAllText(Value(args, fileIndex));
                JsonConvert.PopulateObject(json, settings, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            settings.Policy = Merge(DefaultPolicy(), settings.Policy);
            settings.ClientSettings = Merge(DefaultClientSettings(), settings.ClientSettings);
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--settings": i++; break;
                    case "--port": settings.Port = int.Parse(Value(args, i++)); break;
                    case "--data": settings.DataFolder = Value(args, i++); break;
                    case "--password-min-length": settings.PasswordPolicy.MinimumLength = int.Parse(Value(args, i++)); break;
                    case "--policy":
                        var pair = Value(args, i++);
                        int eq = pair.IndexOf('=');
                        if (eq <= 0) throw new ArgumentException("--policy expects <Name>=<value>, got: " + pair);
                        var raw = pair.Substring(eq + 1);
                        JToken value;
                        try { value = JToken.Parse(raw); } catch (JsonException) { value = raw; }
                        settings.Policy[pair.Substring(0, eq)] = value;
                        break;
                    default: throw new ArgumentException("Unknown argument: " + args[i] + Environment.NewLine + Usage);
                }
            }
            settings.DataFolder = Path.GetFullPath(settings.DataFolder);
            return settings;
        }

        private static string Value(string[] args, int i)
        {
            if (i + 1 >= args.Length) throw new ArgumentException(args[i] + " needs a value." + Environment.NewLine + Usage);
            return args[i + 1];
        }

        private static Dictionary<string, T> Merge<T>(Dictionary<string, T> defaults, Dictionary<string, T> given)
        {
            var result = new Dictionary<string, T>(defaults, StringComparer.OrdinalIgnoreCase);
            if (given != null)
                foreach (var entry in given) result[entry.Key] = entry.Value;
            return result;
        }

        private static Dictionary<string, JToken> DefaultPolicy() => JObject.Parse(@"{
            UseSmsGateway: false, UseSmsGatewayChangeable: false, UseSmsGatewayVisible: false, NumberMandatoryForAllRecipients: false,
            ForceConfidentialMessage: false, AllowConfidentialMessage: true, AllowConfidentialMessageVisible: true,
            EncryptedSubject: true, EncryptedSubjectChangeable: true, EncryptedSubjectVisible: true,
            DownloadNotification: true, DownloadNotificationChangeable: true, DownloadNotificationVisible: true,
            ShowFilenames: true, ShowFilenamesChangeable: true, ShowFilenamesVisible: true,
            ShowZipContent: false, ShowZipContentChangeable: true, ShowZipContentVisible: true,
            StorageDuration: 14, StorageDurationChangeable: true, StorageDurationVisible: true,
            RecipientLanguage: 'en', RecipientLanguageChangeable: true, RecipientLanguageVisible: true,
            PasswordModeVisible: true, ClassificationLabel: null, DescriptionText: null, ShowInfoText: false, ColorId: 0,
            SkipTransferDialog: false, TransferLimit: 2048, AllowCustomRecipientMessage: true,
            QuickModeChangeable: true, QuickMode: 'Optional',
            AllowedStandardPasswordModes: ['Generated', 'Manual', 'None'], AllowedQuickPasswordModes: ['Generated', 'Manual', 'None'] }")
            .ToObject<Dictionary<string, JToken>>();

        private static Dictionary<string, JObject> DefaultClientSettings()
        {
            var result = new Dictionary<string, JObject>();
            void Add(string name, string value, string type) => result[name] = new JObject { ["value"] = value, ["restriction"] = "None", ["type"] = type };
            Add("automaticVerificationTimespan", "30", "Integer");
            Add("showPaperclipHint", "true", "Boolean");
            Add("showTermsOfUse", "false", "Boolean");
            Add("storePasswords", "true", "Boolean");
            Add("uiLanguagePreset", "en-GB", "String");
            Add("recipientLanguagePreset", "en-GB", "String");
            Add("logLevel", "0", "Integer");
            Add("uploadHistoryGracePeriod", "30", "Integer");
            Add("keepIncomingAttachmentSizeMax", "-1", "Integer");
            Add("keepIncomingAttachmentSizePrompt", "-1", "Integer");
            Add("keepOutgoingAttachmentSizeMax", "-1", "Integer");
            Add("keepOutgoingAttachmentSizePrompt", "-1", "Integer");
            Add("allowSettingsFromPropertyFiles", "false", "Boolean");
            Add("forceCryptshareAttachmentSizeMin", "-1", "Integer");
            return result;
        }
    }
}
