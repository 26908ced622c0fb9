using System;
using System.Collections.ObjectModel;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Models.SettingsDialog.dataobjects;

namespace Brirotro.TelneVia.Models.Main
{
    /// <summary>
    /// The settings of the user.
    /// </summary>
    public interface IUserSettingsService
    {
        ObservableCollection<AccountSettingsObj> UserAccounts { get; }
        AccountSettingsObj ActiveUserAccount { get; set; }
        ObservableCollection<AccountListObj> AvailableOutlookAccounts { get; }
        string ClientStoreLocation { get; }
        DownloadSettings DownloadSettings { get; }
        DateTime DateOfLastOutlookShutdown { get; }
        int SearchDelayTimerSecondsNewNotifications { get; }
        bool HideCompletedDownloads { get; }
        bool UseCustomUriScheme { get; }
        string UriSchemeCustomUrl { get; }
    }
}
