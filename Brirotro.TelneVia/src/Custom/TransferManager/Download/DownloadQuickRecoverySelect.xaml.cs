/*
 * Lets the user choose a recovery option with radio buttons and remembers the Tag text of the
 * checked button. Continue hands that text to QuickRecoverySelectCallback on the bound
 * DownloadProgressItemViewModel. No only collapses this view and tells the view model nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.ViewModels;

namespace Brirotro.TelneVia.Custom.TransferManager.Download
{
    /// <summary>
    /// Interaction logic for DownloadQuickRecoverySelect.xaml
    /// </summary>
    public partial class DownloadQuickRecoverySelect
    {
        /// <summary>
        /// Holds the Tag text of the most recently checked radio button and stays null until one is
        /// checked.
        /// </summary>
        private string radioButtonTag;

        public DownloadQuickRecoverySelect()
        {
            InitializeComponent();
        }

        private void ButtonBaseYes_OnClick(object sender, RoutedEventArgs e)
        {
            SendResultToViewModel();
        }

        private void ButtonBaseNo_OnClick(object sender, RoutedEventArgs e)
        {
            // Only the view is hidden here, so no callback reaches the view model for this choice.
            Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Continue becomes usable as soon as any option is checked.
            BtnContinue.IsEnabled = true;
            var radioButton = sender as RadioButton;
            if (radioButton != null)
            {
                radioButtonTag = radioButton.Tag.ToString();
                
            }
        }

        private void SendResultToViewModel()
        {
            var viewmodel = DataContext as DownloadProgressItemViewModel;
            if (viewmodel != null) viewmodel.QuickRecoverySelectCallback(radioButtonTag);
        }
    }
}
