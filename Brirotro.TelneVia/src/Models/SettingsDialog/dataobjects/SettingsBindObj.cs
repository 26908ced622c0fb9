using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Brirotro.TelneVia.Models.SettingsDialog.dataobjects
{
    /// <summary>
    /// The server settings of the account shown in the settings dialog: per setting its value, whether it may be
    /// changed (IsEnabled) and whether it is shown (IsVisible). A cleared XBool check box switches its setting off.
    /// </summary>
    public class SettingsBindObj : ModelBase, ICloneable
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public int AutomaticVerificationTimespan { get { return Get<int>(); } set { Set(value); } }
        public bool AutomaticVerificationTimespanBool { get { return Get<bool>(); } set { Set(value); if (!value) AutomaticVerificationTimespan = 0; } }
        public bool AutomaticVerificationTimespanIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool AutomaticVerificationTimespanIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public bool ShowPaperclipHint { get { return Get<bool>(); } set { Set(value); } }
        public bool ShowPaperclipHintIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool ShowPaperclipHintIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public bool ShowTermsOfUse { get { return Get<bool>(); } set { Set(value); } }
        public bool ShowTermsOfUseIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool ShowTermsOfUseIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public bool StorePasswords { get { return Get<bool>(); } set { Set(value); } }
        public bool StorePasswordsIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool StorePasswordsIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public string UiLanguagePreset { get { return Get<string>(); } set { Set(value); } }
        public bool UiLanguagePresetIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool UiLanguagePresetIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public string RecipientLanguagePreset { get { return Get<string>(); } set { Set(value); } }
        public bool RecipientLanguagePresetIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool RecipientLanguagePresetIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public int LogLevel { get { return Get<int>(); } set { Set(value); } }
        public bool LogLevelBool { get { return Get<bool>(); } set { Set(value); LogLevel = value ? Math.Max(LogLevel, 1) : 0; } }
        public bool LogLevelIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool LogLevelIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public int UploadHistoryGracePeriod { get { return Get<int>(); } set { Set(value); } }
        public bool UploadHistoryGracePeriodBool { get { return Get<bool>(); } set { Set(value); if (!value) UploadHistoryGracePeriod = 0; } }
        public bool UploadHistoryGracePeriodIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool UploadHistoryGracePeriodIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public int KeepIncomingAttachmentSizeMax { get { return Get<int>(); } set { Set(value); } }
        public bool KeepIncomingAttachmentSizeMaxBool { get { return Get<bool>(); } set { Set(value); if (!value) KeepIncomingAttachmentSizeMax = -1; } }
        public bool KeepIncomingAttachmentSizeMaxIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool KeepIncomingAttachmentSizeMaxIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public int KeepIncomingAttachmentSizePrompt { get { return Get<int>(); } set { Set(value); } }
        public bool KeepIncomingAttachmentSizePromptBool { get { return Get<bool>(); } set { Set(value); if (!value) KeepIncomingAttachmentSizePrompt = -1; } }
        public bool KeepIncomingAttachmentSizePromptIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool KeepIncomingAttachmentSizePromptIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public int KeepOutgoingAttachmentSizeMax { get { return Get<int>(); } set { Set(value); } }
        public bool KeepOutgoingAttachmentSizeMaxBool { get { return Get<bool>(); } set { Set(value); if (!value) KeepOutgoingAttachmentSizeMax = -1; } }
        public bool KeepOutgoingAttachmentSizeMaxIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool KeepOutgoingAttachmentSizeMaxIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public int KeepOutgoingAttachmentSizePrompt { get { return Get<int>(); } set { Set(value); } }
        public bool KeepOutgoingAttachmentSizePromptBool { get { return Get<bool>(); } set { Set(value); if (!value) KeepOutgoingAttachmentSizePrompt = -1; } }
        public bool KeepOutgoingAttachmentSizePromptIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool KeepOutgoingAttachmentSizePromptIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public int ForceCryptshareAttachmentSizeMin { get { return Get<int>(); } set { Set(value); } }
        public bool ForceCryptshareAttachmentSizeMinBool { get { return Get<bool>(); } set { Set(value); if (!value) ForceCryptshareAttachmentSizeMin = -1; } }
        public bool ForceCryptshareAttachmentSizeMinIsEnabled { get { return Get<bool>(); } set { Set(value); } }
        public bool ForceCryptshareAttachmentSizeMinIsVisible { get { return Get<bool>(); } set { Set(value); } }

        public bool AllowSettingsFromPropertyFiles { get { return Get<bool>(); } set { Set(value); } }

        public object Clone()
        {
            return new SettingsBindObj { _values = new Dictionary<string, object>(_values) };
        }

        private T Get<T>([CallerMemberName] string name = null)
        {
            object value;
            return _values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            _values[name] = value;
            OnPropertyChanged(name);
        }
    }
}
