/*
 * Binds a download-settings panel to the shared user-settings singleton and lets the user pick a
 * folder, accept, abort or skip. The control and three sub-panels each get a different slice of
 * those settings as DataContext, so their bindings resolve against the EML, file or combined
 * options. Accepting goes through the accept-import command, both from the bound command and from
 * SkipDownloadImport. Checkbox changes make WPF re-check whether that command is enabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.TransferManager;
using Brirotro.TelneVia.Logging;
using Brirotro.TelneVia.Models.Main;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Brirotro.TelneVia.Custom.TransferManager.Download
{
    public partial class DownloadImportSettings : UserControl
    {
        public DownloadImportSettings()
        {
            InitializeComponent();
            this.DataContext = PersistentDataModelUserSettings.Instance;

            // The null-conditional chain leaves a sub-panel's DataContext null when the singleton
            // or its download settings are missing, so its bindings stay empty instead of
            // throwing.
            spEml.DataContext = PersistentDataModelUserSettings.Instance?.DownloadSettings?.EmlDownloadSettings;
            spFiles.DataContext = PersistentDataModelUserSettings.Instance?.DownloadSettings?.FileDownloadSettings;
            spEmlAndFiles.DataContext = PersistentDataModelUserSettings.Instance?.DownloadSettings?.EmlAndFileDownloadSettings;

            if (this != null)
            {
                BindCommands(this);
            }
        }

        public void BindCommands(UserControl userControl)
        {
            CommandBindings.Add(new CommandBinding(CustomCommands.AcceptImportSettingsCommand, CustomCommands.ExecuteAcceptImportSettingsCommand, CustomCommands.CanExecuteAcceptImportSettingsCommand));

        }


        private void FolderButton_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                // A trailing backslash is appended, so choosing C:\Mail stores C:\Mail\. The text
                // box is then refreshed from the stored value.
                PersistentDataModelUserSettings.Instance.DownloadSettings.FolderLocation = folderBrowserDialog.SelectedPath + "\\";
                tbFolderName.Text = PersistentDataModelUserSettings.Instance.DownloadSettings.FolderLocation;
            
            }
            folderBrowserDialog.Dispose();
        }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
        }

        private void CheckBoxChecked_Checked(object sender, RoutedEventArgs e)
        {
            // Forces WPF to call CanExecute again, so the accept command's enabled state follows
            // the checkboxes.
            CommandManager.InvalidateRequerySuggested();
        }

        public void SkipDownloadImport()
        {
            // Calls the execute handler directly with a null parameter, without going through
            // CanExecute.
            CustomCommands.ExecuteAcceptImportSettingsCommand(this, null);
        }
    }

}
