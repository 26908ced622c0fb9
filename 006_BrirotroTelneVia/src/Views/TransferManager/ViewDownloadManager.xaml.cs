using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Themes;
using System.Windows;
using System.Windows.Controls;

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
