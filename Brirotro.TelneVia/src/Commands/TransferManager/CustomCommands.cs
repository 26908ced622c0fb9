/*
 * Defines the WPF routed UI commands for the transfer manager's download items, each paired with
 * static Execute and CanExecute handlers whose signatures match a CommandBinding. Most Execute
 * handlers cast the sender to a DownloadProgressItem, read its DataContext as a
 * DownloadProgressItemViewModel, and pass the view model's transfer info to
 * ControllerDownloadManagerStatic or EmailDataHelper. The import-settings and password handlers
 * start from a child control and look up its enclosing DownloadProgressItem instead. When the
 * sender, the parent or the view model has an unexpected type, each handler returns without doing
 * anything. Every CanExecute handler reports true, except the one for accepting import settings,
 * which depends on checkbox state.
 */
using System.Windows;
using System.Windows.Input;
using Brirotro.TelneVia.Controllers.TransferManager;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Custom.TransferManager;
using Brirotro.TelneVia.Custom.TransferManager.Download;
using Brirotro.TelneVia.ViewModels;

namespace Brirotro.TelneVia.Commands.TransferManager
{
    class CustomCommands
    {
        #region Commands
        /// <summary>
        /// Each command exists as a single shared instance, created in the static constructor and
        /// exposed only through a read-only property, so every binding that uses a property refers
        /// to the same command object.
        /// </summary>
        private static readonly RoutedUICommand _showEmail;
        private static readonly RoutedUICommand _provePassword;
        private static readonly RoutedUICommand _showHidePassword;
        private static readonly RoutedUICommand _startDownload;
        private static readonly RoutedUICommand _acceptImportSettings;
        private static readonly RoutedUICommand _showImport;
        private static readonly RoutedUICommand _showDownload;

        /// <summary>
        /// Runs once before any static member is first used, so the command properties never return
        /// an unset field. The first argument is the display text, the second the command name, and
        /// CustomCommands is the owner type.
        /// </summary>
        static CustomCommands()
        {
            _showEmail = new RoutedUICommand("Show Mail", "ShowEmailCommand", typeof(CustomCommands));
            _provePassword = new RoutedUICommand("Prove Password", "ProvePasswordCommand", typeof(CustomCommands));
            _showHidePassword = new RoutedUICommand("Show Hide Password", "ShowHidePasswordCommand", typeof(CustomCommands));
            _startDownload = new RoutedUICommand("Start Download", "StartDownloadCommand", typeof(CustomCommands));
            _acceptImportSettings = new RoutedUICommand("Accept Import Settings", "AcceptImportSettingsCommand", typeof(CustomCommands));
            _showImport = new RoutedUICommand("Show Import", "ShowImportCommand", typeof(CustomCommands));
            _showDownload = new RoutedUICommand("Show Dowload", "ShowDownloadCommand", typeof(CustomCommands));
        }

        public static RoutedUICommand ShowDownloadCommand { get { return _showDownload; } }

        /// <summary>
        /// For a CommandBinding handler the sender is the element that holds the binding, so this
        /// only acts when the binding sits on a DownloadProgressItem.
        /// </summary>
        public static void ExecuteShowDownloadCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DownloadProgressItem downloadProgressItem = sender as DownloadProgressItem;
            if (downloadProgressItem != null)
            {
                DownloadProgressItemViewModel viewModel = downloadProgressItem.DataContext as DownloadProgressItemViewModel;

                if (viewModel != null)
                {
                    // Opens the same view as ExecuteShowImportCommand, but with
                    // ContentShowType.Files instead of Import.
                    ControllerDownloadManagerStatic.ShowImportAndDownloadData(viewModel.TransferDownloadInfoObj,
                        ContentShowType.Files);
                }
            }
        }

        /// <summary>
        /// Always enabled; the Execute handler makes its own type checks instead.
        /// </summary>
        public static void CanExecuteShowDownloadCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedUICommand ShowImportCommand { get { return _showImport; } }

        public static void ExecuteShowImportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DownloadProgressItem downloadProgressItem = sender as DownloadProgressItem;
            if (downloadProgressItem != null)
            {
                DownloadProgressItemViewModel viewModel = downloadProgressItem.DataContext as DownloadProgressItemViewModel;

                if (viewModel != null)
                {
                    ControllerDownloadManagerStatic.ShowImportAndDownloadData(viewModel.TransferDownloadInfoObj,
                        ContentShowType.Import);
                }
            }
        }

        public static void CanExecuteShowImportCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedUICommand AcceptImportSettingsCommand { get { return _acceptImportSettings; } }

        public static void ExecuteAcceptImportSettingsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var downloadImportSettings = sender as DownloadImportSettings;
            if (downloadImportSettings == null) return;

            // The callback works on the whole download item, so the enclosing DownloadProgressItem
            // is looked up from the settings control that raised the command.
            var downloadProgressItem =
                UIHelper.FindVisualParent<DownloadProgressItem>(downloadImportSettings);
            if (downloadProgressItem == null) return;

            ControllerDownloadManagerStatic.ImportSettingsCallback(downloadProgressItem);
        }

        /// <summary>
        /// Only the first visible panel is tested, in the order spEml, spEmlAndFiles, spFiles. For
        /// example, if spEml is visible and both of its boxes are unchecked, the result is false
        /// even when boxes on the other panels are checked. If no panel is visible, or the sender
        /// is not a DownloadImportSettings, the command stays disabled.
        /// </summary>
        public static void CanExecuteAcceptImportSettingsCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;

            if (sender is DownloadImportSettings)
            {
                DownloadImportSettings importSettings = sender as DownloadImportSettings;

                // Within a panel, one checked box out of its pair is enough to enable the command.
                if (importSettings.spEml.Visibility == Visibility.Visible)
                {
                    if (importSettings.cbImportEmlAfterDownloadspEml.IsChecked.Value || importSettings.cbSaveDataToFileSystemspEml.IsChecked.Value)
                    {
                        canExecute = true;
                    }
                }
                else if (importSettings.spEmlAndFiles.Visibility == Visibility.Visible)
                {
                    if (importSettings.cbImportEmlAfterDownloadspEmlAndFiles.IsChecked.Value || importSettings.cbSaveDataToFileSystemspEmlAndFiles.IsChecked.Value)
                    {
                        canExecute = true;
                    }
                }
                else if (importSettings.spFiles.Visibility == Visibility.Visible)
                {

                    // Unlike the other two panels, the files panel pairs saving to the file system
                    // with adding data to the notification mail instead of an import option.
                    if (importSettings.cbAddDataToNotoficationMailspFiles.IsChecked.Value || importSettings.cbSaveDataToFileSystemspFiles.IsChecked.Value)
                    {
                        canExecute = true;
                    }
                }
            }

            e.CanExecute = canExecute;
        }

        public static RoutedUICommand StartDownloadCommand { get { return _startDownload; } }

        public static void ExecuteStartDownloadCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender is DownloadProgressItem)
            {
                DownloadProgressItemViewModel viewModel = (sender as DownloadProgressItem).DataContext as DownloadProgressItemViewModel;
                if (viewModel != null)
                {
                    // The view model supplies its own client to the prerequisite check, so this
                    // handler only routes the command to the view model.
                    viewModel.CheckDownloadPrerequisites(viewModel.GetClient());
                }
            }
        }

        public static void CanExecuteStartDownloadCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedUICommand ProvePasswordCommand { get { return _provePassword; } }

        public static void ExecuteProvePasswordCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            var provePasswordBox = sender as DownloadPasswordInput;
            if (provePasswordBox == null)
            {
                return;
            }

            // The password input lives inside a download item, and the callback needs that item
            // rather than the input control.
            var downloadProgressItem = UIHelper.FindVisualParent<DownloadProgressItem>(provePasswordBox);
            if (downloadProgressItem == null)
            {
                return;
            }

            // Any checking of the entered password happens in the controller callback; this
            // handler only locates the item.
            ControllerDownloadManagerStatic.InitDownloadPasswordInputCallback(downloadProgressItem);
        }

        public static void CanExecuteProvePasswordCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        public static RoutedUICommand ShowEmailCommand { get { return _showEmail; } }

        public static void ExecuteShowEmailCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DownloadProgressItem downloadProgressItem = sender as DownloadProgressItem;
            if (downloadProgressItem != null)
            {
                DownloadProgressItemViewModel viewModel = downloadProgressItem.DataContext as DownloadProgressItemViewModel;

                if (viewModel != null)
                {
                    // The message is opened by the entry ID saved on the transfer info, not by
                    // anything held in the item control.
                    EmailDataHelper.ShowEmailByEntryID(viewModel.TransferDownloadInfoObj.ReceivedMessageEntryID);
                }
            }
        }

        public static void CanExecuteShowEmailCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion Commands
    }
}
