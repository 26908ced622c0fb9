using System.Xml.Serialization;
using Brirotro.TelneVia.Models.Main;

namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// Object that holds the settings for all accounts: how the Cryptshare servers are reached.
    /// </summary>
    public class GlobalUserSettings
    {
        public ProxyTypes ProxyType { get; set; }

        /// <summary>
        /// The choice in the dialog, taken over into ProxyType when the dialog is confirmed.
        /// </summary>
        [XmlIgnore]
        public ProxyTypes CurrentProxyType { get; set; }

        public string ProxyUrl { get; set; }
        public int? ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPassword { get; set; }
    }
}
