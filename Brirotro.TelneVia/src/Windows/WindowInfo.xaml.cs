#region using-directives
using NLog;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.Themes;
using System;
using System.Windows;
using Tomers.WPF.Localization;
#endregion

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowInfo.xaml
    /// </summary>
    public partial class WindowInfo : Window
    {
        #region fields
        // crate the log instance
        private static Logger log = LogManager.GetCurrentClassLogger();
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowInfo"/> class.
        /// </summary>
        /// <param name="infoMessage">The info message.</param>
        public WindowInfo(string infoMessage)
        {
            try
            {
                // check tha parameter
                if (String.IsNullOrEmpty(infoMessage))
                {
                    throw new ArgumentException("Parameter is null or empty!", "infoMessage");
                }

                // init controls
                this.InitializeComponent();

                // release and re-init the control that contains the information so it is rebuilding and we see the icon
                this.InfoIcon.IsEnabled = false;
                this.InfoIcon.IsEnabled = true;

                this.Title = LanguageDictionary.Current.Translate<string>("InfoWindowHeader", "Text");
                this.Icon = new CryptshareResourceManager().CryptShareWindowIcon;
                this.DataContext = this;
                this.Focus(); // force focus
                this.tbMessage.Text = infoMessage;
                ThemeChanger.Instance.ChangeTheme(this);
            }
            catch (Exception exc)
            {
                log.Error(exc, "Failed to process 'WindowInfo'!");
                throw;
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
