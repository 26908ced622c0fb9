using System.ComponentModel;
using System.Windows;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.Themes;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Asks whether dropped folders are sent as one zip file (result true, named by <see cref="tbZipName"/>) or as their files (false).
    /// </summary>
    public partial class WindowZipDialog : Window
    {
        /// <summary>
        /// The dialog was closed without a choice.
        /// </summary>
        public bool WasCanceld { get; private set; }

        /// <param name="hitFileSizeThreshold">A file is too large to be zipped: only sending the files is offered.</param>
        public WindowZipDialog(bool hitFileSizeThreshold)
        {
            InitializeComponent();
            Title = LanguageDictionary.Current.Translate<string>("ZipDialogHeader", "Text");
            Icon = new CryptshareResourceManager().CryptShareWindowIcon;
            tbInfo.Text = LanguageDictionary.Current.Translate<string>(hitFileSizeThreshold ? "ZipDialogFileSizeThresholdMsg" : "ZipDialogMsg", "Text");
            btnZip.IsEnabled = !hitFileSizeThreshold;
            ThemeChanger.Instance.ChangeTheme(this);
        }

        private void ZipButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbZipName.Text)) return;
            DialogResult = true;
        }

        private void DontZipButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            WasCanceld = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            WasCanceld |= !DialogResult.HasValue;
        }
    }
}
