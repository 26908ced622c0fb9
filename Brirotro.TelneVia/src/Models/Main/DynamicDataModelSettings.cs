using System;
using System.Collections.Generic;
using System.Globalization;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;

namespace Brirotro.TelneVia.Models.Main
{
    /// <summary>DynamicDataModelSettings dynamic model
    /// The settings that the Cryptshare server gives for each account (client settings), keyed by the account's address.
    /// </summary>
    public class DynamicDataModelSettings : IServerSettingsService
    {
        //Singleton
        public static DynamicDataModelSettings Instance { get { return instance; } }
        private static DynamicDataModelSettings instance = new DynamicDataModelSettings();

        /// <summary>
        /// Account address → setting name → value; the addresses are compared without case.
        /// </summary>
        public Dictionary<string, SerializableDictionary<string, ServerOptionValue>> SettingsList { get; } =
            new Dictionary<string, SerializableDictionary<string, ServerOptionValue>>(StringComparer.OrdinalIgnoreCase);

        public bool SettingsSyncIsBusy { get; set; }

        /// <summary>
        /// The settings of the account shown in the settings dialog.
        /// </summary>
        public SettingsBindObj SettingsBindObj { get; } = new SettingsBindObj();

        public int GlobLogLevel { get; set; }

        public bool LanguageSettingsVisibilityGrp { get; set; }
        public bool PasswordSettingsVisibilityGrp { get; set; }
        public bool TermsSettingsVisibilityGrp { get; set; }
        public bool VerificationSettingsVisibilityGrp { get; set; }
        public bool TransferSettingsVisibilityGrp { get; set; }
        public bool AttachmentsSettingsVisibilityGrp { get; set; }
        public bool LogSettingsVisibilityGrp { get; set; }

        /// <summary>
        /// The value of a setting of an account, converted to the type asked for.
        /// </summary>
        public T GetDictValue<T>(string smtpAddress, string key)
        {
            return (T)Convert.ChangeType(SettingsList[smtpAddress][key].Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
