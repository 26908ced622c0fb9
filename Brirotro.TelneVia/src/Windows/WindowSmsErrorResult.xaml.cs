#region using-directives
using System.Collections.Generic;
using System.Windows;
using Brirotro.TelneVia.Models.SMS.dataobjects;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.Themes;
using Tomers.WPF.Localization;
#endregion

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowSmsErrorResult.xaml: the SMS messages of a transfer that the gateway did not accept.
    /// </summary>
    public partial class WindowSmsErrorResult : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowSmsErrorResult"/> class.
        /// </summary>
        /// <param name="smsErrorResults">The messages not accepted.</param>
        public WindowSmsErrorResult(List<SmsErrorResultObj> smsErrorResults)
        {
            this.InitializeComponent();
            this.Title = LanguageDictionary.Current.Translate<string>("SmsErrorResultWindowHeader", "Text");
            this.Icon = new CryptshareResourceManager().CryptShareWindowIcon;
            this.lvSmsErrorResults.ItemsSource = smsErrorResults;
            ThemeChanger.Instance.ChangeTheme(this);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
