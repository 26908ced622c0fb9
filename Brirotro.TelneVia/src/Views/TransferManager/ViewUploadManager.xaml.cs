/*
 * Upload list panel of the transfer manager with a button that clears the upload history and a
 * combo box that filters the shown uploads by account. Captions and theme are applied in the
 * constructor; clearing runs only after a Yes confirmation and goes through the view model's
 * delete command.
 */
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Views.TransferManager
{
    /// <summary>
    /// Interaktionslogik für ViewUploadManager.xaml
    /// </summary>
    public partial class ViewUploadManager : UserControl
    {
        public ViewUploadManager()
        {      
            InitializeComponent();
            btnDelete.Content = LanguageDictionary.Current.Translate<string>("UploadManagerClearBtn", "Content");
            btnDelete.ToolTip = LanguageDictionary.Current.Translate<string>("UploadManagerClearBtnTT", "Content");
            ThemeChanger.Instance.ChangeTheme(this);
        }
        
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(LanguageDictionary.Current.Translate<string>("ClearUploadHistoryMsg", "Text"), LanguageDictionary.Current.Translate<string>("WarningMsgBox", "Text"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var viewModel = this.DataContext as WPFSubpaneHostExplorerViewModel;
                if (viewModel != null)
                {
                    // Executes the command without checking CanExecute, passing null as its
                    // parameter.
                    viewModel.DeleteUploadListCommand.Execute(null);
                }
            }
        }

        private void CbAvailableAccounts_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection, or a selected item that is not a string, the filter receives "*";
            // a selected address such as a string entry in the list is passed as it is.
            ControllerUploadManagerStatic.FilterUploadManagerByEmailAddress(cbAvailableAccounts.SelectedItem as string ?? "*", ScrollViewer);
        }

    }
}
