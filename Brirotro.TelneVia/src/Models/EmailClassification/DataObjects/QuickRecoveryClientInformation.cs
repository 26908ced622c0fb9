/*
 * Read-only view of one client's details, fixed by the constructor, with two computed strings for
 * display.
 */
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Models.EmailClassification.DataObjects
{
    using System;

    public class QuickRecoveryClientInformation
    {
        public QuickRecoveryClientInformation(string clientName, string clientVersion, string lastUsedIp, string platform, DateTime lastUse)
        {
            ClientName = clientName;
            ClientVersion = clientVersion;
            LastUsedIp = lastUsedIp;
            Platform = platform;
            LastUse = lastUse;
        }

        public string ClientName { get; private set; }
        public string ClientVersion { get; private set; }
        public string LastUsedIp { get; private set; }
        public string Platform { get; private set; }
        public DateTime LastUse { get; private set; }
        /// <summary>
        /// Recomputed on each read from the current culture's short date and short time patterns,
        /// joined by one space.
        /// </summary>
        public string LastUseString => LastUse.ToShortDateString() + " " + LastUse.ToShortTimeString();
        /// <summary>
        /// The translated template receives name, version and platform as arguments 0, 1 and 2, and
        /// is fetched on every read, so the text follows the active language.
        /// </summary>
        public string ClientSummary => string.Format(LanguageDictionary.Current.Translate<string>("QuickRecoveryClientSummary", "Text"), ClientName, ClientVersion, Platform);
    }
}
