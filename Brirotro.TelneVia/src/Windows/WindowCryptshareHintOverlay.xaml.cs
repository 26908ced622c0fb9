/*
 * Shows an overlay sized to the active Outlook inspector's bounds. Its accept button stores the
 * user's choice about the paperclip hint in the current account's settings and then closes the
 * overlay.
 */
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Custom.Main;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.Main.DataObjects;
using Brirotro.TelneVia.Themes;
using System.Runtime.InteropServices;
using System.Windows;

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowCryptshareHintOverlay.xaml
    /// </summary>
    public partial class WindowCryptshareHintOverlay : Window
    {
        public WindowCryptshareHintOverlay()
        {
            InitializeComponent();
            ThemeChanger.Instance.ChangeTheme(this);
        }

        private void AcceptedButton_Click(object sender, RoutedEventArgs e)
        {
            var smtpAddress = EmailDataHelper.GetCurrentUserSmtpAddress(false);

            // Settings are keyed by the current user's SMTP address. The stored value is the
            // negated checkbox state as text, so a checked box writes "False".
            var accountSettings = DynamicDataModelSettings.Instance.SettingsList[smtpAddress];
            ServerOptionValue setting = accountSettings["showPaperclipHint"];
            setting.Value = (!cbAgreement.IsChecked).Value.ToString();

            Close();
        }

        private void DeclinedButton_Click(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Microsoft.Office.Interop.Outlook.Inspector inspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();

            // Each inspector coordinate is multiplied by the same DPI factor, so the overlay lines
            // up with the inspector window; the COM reference is then released because it is used
            // only in this handler.
            this.Left = inspector.Left * UIHelper.CalculateDpiScaleFactor();
            this.Top = inspector.Top * UIHelper.CalculateDpiScaleFactor();
            this.Width = inspector.Width * UIHelper.CalculateDpiScaleFactor();
            this.Height = inspector.Height * UIHelper.CalculateDpiScaleFactor();

            if (inspector != null)
            {
                Marshal.ReleaseComObject(inspector);
            }
        }
    }
}
