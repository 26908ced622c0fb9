/*
 * Turns the Yes and No button clicks into true or false and passes it to QuickConfirmationCallback
 * on the DownloadProgressItemViewModel that serves as DataContext.
 */
using System.Windows;
using Brirotro.TelneVia.ViewModels;

namespace Brirotro.TelneVia.Custom.TransferManager.Download
{
    /// <summary>
    /// Interaction logic for DownloadQuickConfirmation.xaml
    /// </summary>
    public partial class DownloadQuickConfirmation
    {
        public DownloadQuickConfirmation()
        {
            InitializeComponent();
        }

        private void ButtonBaseYes_OnClick(object sender, RoutedEventArgs e)
        {
            SendResultToViewModel(true);
        }

        private void ButtonBaseNo_OnClick(object sender, RoutedEventArgs e)
        {
            SendResultToViewModel(false);
        }

        private void SendResultToViewModel(bool result)
        {
            // If the DataContext is missing or of another type, the click is silently ignored.
            var viewmodel = DataContext as DownloadProgressItemViewModel;
            if (viewmodel != null) viewmodel.QuickConfirmationCallback(result);
        }
    }
}
