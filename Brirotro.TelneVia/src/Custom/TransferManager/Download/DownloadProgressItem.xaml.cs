/*
 * Code-behind for one download entry in a transfer list. The constructor fills button and label
 * texts from the language dictionary, adds the transfer command bindings and applies the current
 * theme. On load, a TransferDownloadInfoObj given as DataContext is replaced by a
 * DownloadProgressItemViewModel that wraps it and this control. The close and restart-invitation
 * handlers reach that view model through DataContext. Mouse enter and leave toggle a highlight
 * border.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.TransferManager;
using Brirotro.TelneVia.Custom.CircularProgressBar;
using Brirotro.TelneVia.Models.TrasnferManager.dataobjects;
using Brirotro.TelneVia.Themes;
using Brirotro.TelneVia.ViewModels;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Custom.TransferManager.Download
{
    /// <summary>
    /// Interaction logic for DownloadProgressitem.xaml
    /// </summary>
    public partial class DownloadProgressItem : UserControl
    {
        public DownloadProgressItem()
        {
            this.InitializeComponent();
            // The translations become format strings for the two labels: the label's content is
            // formatted with the translated pattern rather than replaced by it.
            lbRevoked.ContentStringFormat = LanguageDictionary.Current.Translate<string>("DownloadRevokedLabel", "Content");
            lbExpired.ContentStringFormat = LanguageDictionary.Current.Translate<string>("DownloadExpiredLabel", "Content");
            btnRestartQuickInvitation.Content = LanguageDictionary.Current.Translate<string>("DownloadRestartQuickBtn", "Content");
            btnRestartQuickInvitation.ToolTip = LanguageDictionary.Current.Translate<string>("DownloadRestartQuickBtnTT", "Content");
            btnStartDownload.Content = LanguageDictionary.Current.Translate<string>("DownloadStartBtn", "Content");
            btnStartDownload.ToolTip = LanguageDictionary.Current.Translate<string>("DownloadStartBtnTT", "Content");
            btnShowDownload.Content = LanguageDictionary.Current.Translate<string>("DownloadShowFilesBtn", "Content");
            btnShowDownload.ToolTip = LanguageDictionary.Current.Translate<string>("DownloadShowFilesBtnTT", "Content");
            btnShowImport.Content = LanguageDictionary.Current.Translate<string>("DownloadShowImportBtn", "Content");
            btnShowImport.ToolTip = LanguageDictionary.Current.Translate<string>("DownloadShowImportBtnTT", "Content");
            btnShowEmail.Content = LanguageDictionary.Current.Translate<string>("DownloadShowEmailBtn", "Content");
            btnShowEmail.ToolTip = LanguageDictionary.Current.Translate<string>("DownloadShowEmailBtnTT", "Content");

            if (this != null)
            {
                // Routes the four commands raised inside this control to the static CustomCommands
                // handlers, whose CanExecute methods decide whether each button is enabled.
                this.BindCommands(this);
            }


            ThemeChanger.Instance.ChangeTheme(this);


        }

        private void DownloadProgressItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            var transferDownloadInfoObj = this.DataContext as TransferDownloadInfoObj;
            if (transferDownloadInfoObj != null)
            {
                // Once swapped, DataContext is the view model, so a later Loaded event fails the
                // cast and does not wrap it again.
                this.DataContext = new DownloadProgressItemViewModel(transferDownloadInfoObj, this);
            }
        }


        private void BindCommands(UserControl userControl)
        {
            this.CommandBindings.Add(new CommandBinding(CustomCommands.ShowEmailCommand, CustomCommands.ExecuteShowEmailCommand, CustomCommands.CanExecuteShowEmailCommand));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.StartDownloadCommand, CustomCommands.ExecuteStartDownloadCommand, CustomCommands.CanExecuteStartDownloadCommand));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.ShowDownloadCommand, CustomCommands.ExecuteShowDownloadCommand, CustomCommands.CanExecuteShowDownloadCommand));
            this.CommandBindings.Add(new CommandBinding(CustomCommands.ShowImportCommand, CustomCommands.ExecuteShowImportCommand, CustomCommands.CanExecuteShowImportCommand));
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.borderHighlight.Visibility = Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden rather than Collapsed keeps the border's layout space, so the item does not
            // resize as the pointer leaves.
            this.borderHighlight.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Lets outside code start the download by calling the start handler directly, with this
        /// control as sender and no event arguments, without going through its CanExecute check.
        /// </summary>
        public void TriggerDownloadFromExternal(object sender, RoutedEventArgs e)
        {

            CustomCommands.ExecuteStartDownloadCommand(this, null);
        }

        private void TbCloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as DownloadProgressItemViewModel;
            // Before Loaded has installed the view model, the cast yields null and the click does
            // nothing.
            vm?.CancelDownload();
        }

        private void ButtonBase_RestartQuickInvitation(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as DownloadProgressItemViewModel;
            // This also depends on Loaded having replaced the DataContext first.
            vm?.RestartQuickInvitation();
        }
    }
}
