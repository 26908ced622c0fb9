using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;

namespace Brirotro.TelneVia.Custom.TransferManager.Upload
{
    /// <summary>
    /// Interaction logic for UploadProgressCancelItem.xaml
    /// Asks whether the running upload shall be cancelled.
    /// </summary>
    public partial class UploadProgressCancelItem : UserControl
    {
        private TransferUploadInfoObj _transferUploadInfoObj;

        public UploadProgressCancelItem()
        {
            InitializeComponent();
        }

        public void PrepareUploadProgressCancelItem(TransferUploadInfoObj transferUploadInfoObj)
        {
            _transferUploadInfoObj = transferUploadInfoObj;
        }

        public void OpenDialog()
        {
            Visibility = Visibility.Visible;
        }

        private void ButtonBaseYes_OnClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            ControllerUploadManagerStatic.StopUpload(_transferUploadInfoObj);
        }

        private void ButtonBaseNo_OnClick(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
