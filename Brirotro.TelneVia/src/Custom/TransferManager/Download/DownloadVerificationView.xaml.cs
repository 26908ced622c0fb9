/*
 * Shows a circular progress bar while mails are scanned. The constructor moves down and enlarges
 * its second state label and fills it with the localized scan message plus an ellipsis. It then
 * applies the current theme to the view.
 */
using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.Custom.CircularProgressBar;
using Brirotro.TelneVia.Themes;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Custom.TransferManager.Download
{
    public partial class DownloadVerificationView : UserControl
    {
        public DownloadVerificationView()
        {
            InitializeComponent();

            cpBar.lbState2.Margin = new Thickness(0, 85, 0, 0);
            cpBar.lbState2.Content = LanguageDictionary.Current.Translate<string>("ScanForMailsMsg", "Text") + "...";
            cpBar.lbState2.FontSize = 16;

            ThemeChanger.Instance.ChangeTheme(this);
        }
    }
}
