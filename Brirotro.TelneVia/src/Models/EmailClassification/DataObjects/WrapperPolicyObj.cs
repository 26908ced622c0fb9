/*
 * Serializable settings bag for one classification's transfer policy. Most options come as a value
 * plus Changeable and Visible flags, and the constructor decides which of these start true. Every
 * other flag starts false, the numbers start at zero, and the strings and collections start null
 * until assigned.
 */
using Cryptshare.API;
using System;
using System.Collections.Generic;

namespace Brirotro.TelneVia.Models.EmailClassification.DataObjects
{
    [Serializable]
    public class WrapperPolicyObj
    {
        /// <summary>
        /// Thirteen flags default to true here. All of them except EncryptedSubject are Visible or
        /// Changeable flags. Values such as DownloadNotification, ShowFilenames and ShowZipContent
        /// stay false, as do EncryptedSubjectChangeable and ShowFilenamesChangeable.
        /// </summary>
        public WrapperPolicyObj()
        {
            AllowConfidentialMessageVisible = true;
            EncryptedSubject = true;
            DownloadNotificationChangeable = true;
            EncryptedSubjectVisible = true;
            DownloadNotificationVisible = true;
            ShowFilenamesVisible = true;
            ShowZipContentChangeable = true;
            ShowZipContentVisible = true;
            StorageDurationChangeable = true;
            StorageDurationVisible = true;
            PasswordModeVisible = true;
            RecipientLanguageChangeable = true;
            RecipientLanguageVisible = true;
        }

        /// <summary>
        /// The SMS gateway options get no constructor default, so all three start false.
        /// </summary>
        public bool UseSmsGateway { get; set; }
        public bool UseSmsGatewayChangeable { get; set; }
        public bool UseSmsGatewayVisible { get; set; }
        public bool NumberMandatoryForAllRecipients { get; set; }
        public bool ForceConfidentialMessage { get; set; }
        public bool AllowConfidentialMessage { get; set; }
        public bool AllowConfidentialMessageVisible { get; set; }
        public bool EncryptedSubject { get; set; }
        public bool EncryptedSubjectChangeable { get; set; }
        public bool EncryptedSubjectVisible { get; set; }
        public bool DownloadNotification { get; set; }
        public bool DownloadNotificationChangeable { get; set; }
        public bool DownloadNotificationVisible { get; set; }
        public bool ShowFilenames { get; set; }
        public bool ShowFilenamesChangeable { get; set; }
        public bool ShowFilenamesVisible { get; set; }
        public bool ShowZipContent { get; set; }
        public bool ShowZipContentChangeable { get; set; }
        public bool ShowZipContentVisible { get; set; }
        /// <summary>
        /// StorageDuration starts at 0 and RecipientLanguage at null, even though their Changeable
        /// and Visible flags start true.
        /// </summary>
        public int StorageDuration { get; set; }
        public bool StorageDurationChangeable { get; set; }
        public bool StorageDurationVisible { get; set; }
        public string RecipientLanguage { get; set; }
        public bool RecipientLanguageChangeable { get; set; }
        public bool RecipientLanguageVisible { get; set; }
        public bool PasswordModeVisible { get; set; }
        public string ClassificationLabel { get; set; }
        public string DescriptionText { get; set; }
        public bool ShowInfoText { get; set; }
        public int ColorId { get; set; }
        public bool SkipTransferDialog { get; set; }
        public int TransferLimit { get; set; }
        /// <summary>
        /// Like the two password mode collections below, this is null until assigned, so enumerate
        /// it only after a null check.
        /// </summary>
        public ICollection<string> FailedEmailAddresses { get; set; }
        public bool AllowCustomRecipientMessage { get; set; }

        public bool QuickModeChangeable { get; set; }
        /// <summary>
        /// QuickModeChangeable, IsVerificationQuickEnabled and RecoveryRequired start false, and
        /// QuickMode holds its enum's default value.
        /// </summary>
        public QuickMode QuickMode { get; set; }
        public ICollection<PasswordMode> AllowedStandardPasswordModes { get; set; }
        public ICollection<PasswordMode> AllowedQuickPasswordModes { get; set; }
        public bool IsVerificationQuickEnabled { get; set; }
        public bool RecoveryRequired { get; set; }
    }
}
