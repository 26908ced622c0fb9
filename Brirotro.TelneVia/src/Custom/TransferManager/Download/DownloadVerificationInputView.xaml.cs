/*
 * Sends the verification text the user typed to VerificationInputCallback on the bound
 * DownloadProgressItemViewModel. Closing the view sends an empty string instead.
 */
using System.Windows;
using Brirotro.TelneVia.ViewModels;

namespace Brirotro.TelneVia.Custom.TransferManager.Download
{
    /// <summary>
    /// Interaction logic for DownloadVerificationInputView.xaml
    /// </summary>
    public partial class DownloadVerificationInputView
    {
        public DownloadVerificationInputView()
        {
            InitializeComponent();
        }

        private void ButtonBaseClose_OnClick(object sender, RoutedEventArgs e)
        {
            SendResultToViewModel("");
        }

        private void ButtonBaseSend_OnClick(object sender, RoutedEventArgs e)
        {
            // Trimming means input made only of spaces reaches the view model as an empty string,
            // just like closing.
            SendResultToViewModel(TextBox.Text.Trim());
        }

        private void SendResultToViewModel(string result)
        {
            var viewmodel = DataContext as DownloadProgressItemViewModel;
            if (viewmodel != null) viewmodel.VerificationInputCallback(result);
        }
    }
}
