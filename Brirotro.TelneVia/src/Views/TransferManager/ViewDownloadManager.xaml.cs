using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Themes;
using System.Windows;
using System.Windows.Controls;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Views.TransferManager
{
    /// <summary>
    /// Interaktionslogik für ViewDownloadManager.xaml
    /// </summary>
    public partial class ViewDownloadManager : UserControl
    {
        public ViewDownloadManager()
        {
            InitializeComponent();
            btnSearch.Content = LanguageDictionary.Current.Translate<string>("DownloadManagerSearchBtn", "Content");
            btnSearch.ToolTip = LanguageDictionary.Current.Translate<string>("DownloadManagerSearchBtnTT", "Content");
            btnStop.Content = LanguageDictionary.Current.Translate<string>("DownloadManagerStopBtn", "Content");
            btnStop.ToolTip = LanguageDictionary.Current.Translate<string>("DownloadManagerStopBtnTT", "Content");
            ThemeChanger.Instance.ChangeTheme(this);
        }

        /// <summary>
        /// Refresh lists the folders to search for notification mails; while a search runs it stops it.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            ControllerDownloadManagerStatic.ListAvailableFolderForSearch(this);
        }
    }
}
