/*
 * Host control of the transfer manager that builds its own view model from the shared singleton
 * lists of downloads, uploads and accounts and from the saved user settings for list size, hiding
 * completed downloads and the last view shown. The view model is created once per control instance
 * in the constructor, so these settings are read when the control is constructed.
 */
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.TrasnferManager;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;

namespace Brirotro.TelneVia.Views.TransferManager
{
    /// <summary>
    /// Interaktionslogik für WPFSubpaneHostExplorer.xaml
    /// </summary>
    public partial class WPFSubpaneHostExplorer : UserControl
    {
        public WPFSubpaneHostExplorer()
        {
            InitializeComponent();
            this.DataContext = new WPFSubpaneHostExplorerViewModel(DynamicDataModelTransferManagerList.Instance.ListOfDownloads,
                                                                   DynamicDataModelTransferManagerList.Instance.ListOfUploads,
                                                                   DynamicDataModelTransferManagerList.Instance.AvailableAccounts,
                                                                   PersistentDataModelUserSettings.Instance.DefaultTransferManagerListSize,
                                                                   PersistentDataModelUserSettings.Instance.HideCompletedDownloads,
                                                                   PersistentDataModelUserSettings.Instance.LastTransferManagerView);
            // Runs after the DataContext is set, so command states are requeried against the new
            // view model; the theme is applied last.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            ThemeChanger.Instance.ChangeTheme(this);

        }
    }
}
