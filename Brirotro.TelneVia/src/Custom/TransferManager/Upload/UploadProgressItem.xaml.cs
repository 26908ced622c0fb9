using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.ViewModels;

namespace Brirotro.TelneVia.Custom.TransferManager.Upload
{
    /// <summary>
    /// Interaction logic for UploadProgressItem.xaml
    /// An upload in the upload manager: one progress bar per file, the cancel of a running upload.
    /// </summary>
    public partial class UploadProgressItem : UserControl
    {
        public UploadProgressItem()
        {
            InitializeComponent();
            ThemeChanger.Instance.ChangeTheme(this);
        }

        private void UploadProgressItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            var transferUploadInfoObj = DataContext as TransferUploadInfoObj;
            if (transferUploadInfoObj != null)
            {
                ControllerTransferManagerStatic.FillProgressBarPerFile(this);
                DataContext = new UploadProgressItemViewModel(transferUploadInfoObj);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as UploadProgressItemViewModel;
            if (viewModel != null)
            {
                ControllerTransferManagerStatic.ShowUploadProgressCancelDialog(uploadProgressCancelItem, viewModel.TransferUploadInfoObj, this);
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            borderHighlight.Visibility = Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            borderHighlight.Visibility = Visibility.Hidden;
        }
    }
}
