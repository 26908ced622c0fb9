using System;
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.Themes;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Shows the server's terms of use over the compose window; accepting them stores their date in the active account.
    /// </summary>
    public partial class WindowTermsOfUseOverlay : Window
    {
        private readonly Inspector _inspector;
        private readonly IUserSettingsService _userSettingsService;
        private readonly DateTime _termsOfUseLastChanged;

        public WindowTermsOfUseOverlay(Inspector inspector, IUserSettingsService userSettingsService, DateTime termsOfUseLastChanged)
        {
            InitializeComponent();
            _inspector = inspector;
            _userSettingsService = userSettingsService;
            _termsOfUseLastChanged = termsOfUseLastChanged;
            Title = LanguageDictionary.Current.Translate<string>("TermsOfUseHeader", "Text");
            Icon = new CryptshareResourceManager().CryptShareWindowIcon;
            tbTermsOfUse.Text = ControllerServerIOStatic.GetTermsOfUseFromServer(ControllerServerIOStatic.GenerateClient(userSettingsService.ActiveUserAccount), PersistentDataModelUserSettings.Instance.UILanguage);
            ThemeChanger.Instance.ChangeTheme(this);
        }

        private void AcceptedButton_Click(object sender, RoutedEventArgs e)
        {
            _userSettingsService.ActiveUserAccount.LastAcceptedTermsOfUse = _termsOfUseLastChanged;
            ControllerSystemIOStatic.SaveSettings();
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Left = _inspector.Left * UIHelper.CalculateDpiScaleFactor();
            this.Top = _inspector.Top * UIHelper.CalculateDpiScaleFactor();
            this.Width = _inspector.Width * UIHelper.CalculateDpiScaleFactor();
            this.Height = _inspector.Height * UIHelper.CalculateDpiScaleFactor();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            DynamicModelInspectorAssignement.Instance.TermsOfUseWindowList.Remove(this);
        }
    }
}
