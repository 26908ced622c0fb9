/*
 * Hides the download error hint a short time after this view appears. Once the view has loaded,
 * each time it becomes visible it starts a Windows Forms timer. When the timer ticks, it sets
 * ShowErrorHint on the bound DownloadProgressItemViewModel to Collapsed.
 */
using System;
using System.Windows;
using Brirotro.TelneVia.ViewModels;
using System.Windows.Forms;

namespace Brirotro.TelneVia.Custom.TransferManager.Download
{
    /// <summary>
    /// Interaction logic for DownloadErrorView.xaml
    /// </summary>
    public partial class DownloadErrorView
    {
        public DownloadErrorView()
        {
            InitializeComponent();
        }

        private void DownloadWrongPasswordInputView_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var view = sender as DownloadErrorView;
            if (view == null) return;
            if (!view.IsVisible) return;

            // The interval is in milliseconds, so the hint disappears five seconds after each
            // showing, and every showing creates its own timer.
            var timer = new Timer() { Interval = 5000 };
            timer.Start();
            timer.Tick += (object t, EventArgs args) =>
            {
                // Stopping the timer inside its first tick makes it fire only once.
                timer.Stop();
                var viewmodel = DataContext as DownloadProgressItemViewModel;
                if (viewmodel != null) viewmodel.ShowErrorHint = Visibility.Collapsed;

            };

        }

        private void DownloadWrongPasswordInputView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps a single subscription even if Loaded is
            // raised more than once.
            IsVisibleChanged -= DownloadWrongPasswordInputView_OnIsVisibleChanged;
            IsVisibleChanged += DownloadWrongPasswordInputView_OnIsVisibleChanged;
        }
    }
}
