using System;
using System.Collections.Generic;
using System.Windows;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Themes;

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowPreProcessingResult.xaml
    /// Lists the files that the server's pre-processing removed from an upload; the user sends the transfer with the
    /// remaining files or cancels (revokes) it. Closed without a choice, the transfer keeps waiting for it.
    /// </summary>
    public partial class WindowPreProcessingResult : Window
    {
        private readonly Action _cancelAction;
        private readonly Action _closeAction;
        private readonly Action _processAction;

        public WindowPreProcessingResult(TransferUploadInfoObj transferUploadInfoObj, List<TransferUploadErroredFile> erroredFiles, bool allFilesRemoved, bool resumed,
            Action cancelAction, Action closeAction, Action processAction)
        {
            InitializeComponent();

            _cancelAction = cancelAction;
            _closeAction = closeAction;
            _processAction = processAction;

            Title = transferUploadInfoObj.Subject;
            ItemsControlErroredFiles.ItemsSource = erroredFiles;

            // a resumed transfer was sent already; without files there is nothing left to send
            BtnProcess.Visibility = allFilesRemoved || resumed ? Visibility.Collapsed : Visibility.Visible;
            BtnCancelTransfer.Visibility = resumed ? Visibility.Collapsed : Visibility.Visible;

            ThemeChanger.Instance.ChangeTheme(this);
        }

        private void BtnProcess_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
            _processAction?.Invoke();
        }

        private void BtnCancelTransfer_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
            _cancelAction?.Invoke();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
            _closeAction?.Invoke();
        }
    }
}
