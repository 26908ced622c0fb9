/*
 * Overlay panel in the download manager that lets the user pick folders to search, close the
 * panel, or clear the download history. The constructor sets localized button captions and creates
 * the folder list. On search, the names of checked FolderListItem entries in spFolderList are
 * collected, the panel hides itself, its entries are removed, and the enclosing
 * ViewDownloadManager, found through the visual tree and then cached, is refreshed with the chosen
 * folder names. Every button path ends by hiding the panel.
 */
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.ViewModels;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Views.TransferManager
{
    /// <summary>
    /// Interaktionslogik für ViewSelectFolder.xaml
    /// </summary>
    public partial class ViewSelectFolder : UserControl
    {
        /// <summary>
        /// Reused between searches: cleared at the start of each search and then passed to the
        /// refresh call.
        /// </summary>
        List<string> listOfSelectedFolder = null;
        /// <summary>
        /// Ancestor looked up on first use and cached, since it is only reachable once the control
        /// sits in the visual tree.
        /// </summary>
        private ViewDownloadManager viewDownloadManager = null;

        public ViewSelectFolder()
        {
            InitializeComponent();
            btnClose.Content = LanguageDictionary.Current.Translate<string>("SelectFolderCloseBtn", "Content");
            btnClose.ToolTip = LanguageDictionary.Current.Translate<string>("SelectFolderCloseBtnTT", "Content");
            btnSearch.Content = LanguageDictionary.Current.Translate<string>("SelectFolderSearchBtn", "Content");
            btnSearch.ToolTip = LanguageDictionary.Current.Translate<string>("SelectFolderSearchBtnTT", "Content");
            btnClearDownload.Content = LanguageDictionary.Current.Translate<string>("SelectFolderClearBtn", "Content");
            btnClearDownload.ToolTip = LanguageDictionary.Current.Translate<string>("SelectFolderClearBtnTT", "Content");
            listOfSelectedFolder = new List<string>();
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            listOfSelectedFolder.Clear();
            // Each child is cast to FolderListItem; any other element in spFolderList throws
            // InvalidCastException.
            foreach (FolderListItem item in spFolderList.Children)
            {
                if (item.cbFolderActive.IsChecked == true)
                {
                    // The check box content serves as the folder name; non-string content throws
                    // on the cast.
                    listOfSelectedFolder.Add((string)item.cbFolderActive.Content);
                }
            }

            this.Visibility = Visibility.Hidden;
            // Entries are removed only after their checked names have been copied into
            // listOfSelectedFolder.
            spFolderList.Children.Clear();
            if (viewDownloadManager == null)
            {
                viewDownloadManager = UIHelper.FindVisualParent<ViewDownloadManager>(this);
            }
            // If no ViewDownloadManager ancestor exists, viewDownloadManager stays null and
            // reading StpRefresh throws NullReferenceException.
            ControllerDownloadManagerStatic.RefreshDownloadManager(viewDownloadManager, listOfSelectedFolder, viewDownloadManager.StpRefresh, viewDownloadManager.StpStop);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void ClearDownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer clears anything; No falls through and just hides the panel.
            if (MessageBox.Show(LanguageDictionary.Current.Translate<string>("ClearUploadHistoryMsg", "Text"), LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var viewModel = this.DataContext as WPFSubpaneHostExplorerViewModel;
                if (viewModel != null)
                {
                    // If the DataContext is not that view model, the list is left as it is but the
                    // history is still saved.
                    viewModel.ClearResourceListDownload();
                }
                Controllers.Main.ControllerSystemIOStatic.SaveTransferHistory();
                if (viewDownloadManager == null)
                {
                    viewDownloadManager = UIHelper.FindVisualParent<ViewDownloadManager>(this);
                }
            }

            this.Visibility = Visibility.Hidden;
        }
    }
}
