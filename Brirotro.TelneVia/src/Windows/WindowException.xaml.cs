#region using-directives
using NLog;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.Themes;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using Tomers.WPF.Localization;
#endregion

namespace Brirotro.TelneVia.Windows
{
    /// <summary>
    /// Interaction logic for WindowException.xaml
    /// </summary>
    public partial class WindowException : Window
    {
        #region fields
        // crate the log instance
        private static Logger log = LogManager.GetCurrentClassLogger();
        #endregion

        #region properties
        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public Exception Exception { get; private set; }
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowException"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="exceptionMessage">The exceptionMessage.</param>
        public WindowException(Exception exception, string exceptionMessage = null)
        {
            // init controls
            this.InitializeComponent();

            try
            {
                this.Title = LanguageDictionary.Current.Translate<string>("ExceptionWindowHeader", "Text");
                this.Icon = new CryptshareResourceManager().CryptShareWindowIcon;
                this.Exception = exception;
                this.DataContext = this;
                this.tbStackTrace.Text = this.GetExceptionDetails(exception);
                if (exceptionMessage != null)
                {
                    this.tbMessage.Text = LanguageDictionary.Current.Translate<string>("ExceptionIntroduceLabel", "Text") + "\n" + exceptionMessage;
                }
                else
                {
                    this.tbMessage.Text = LanguageDictionary.Current.Translate<string>("ExceptionIntroduceLabel", "Text") + "\n" + exception.Message;
                }

                ThemeChanger.Instance.ChangeTheme(this);
            }
            catch (Exception exc)
            {
                log.Error(exc, "Failed to process 'WindowException'!");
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
            (sender as System.Windows.Controls.Button).Content = LanguageDictionary.Current.Translate<string>("CopyToClipExBtn", "Content");

            // hide/show grid with stack trace message
            if (this.gridStackTrace.Visibility == Visibility.Collapsed)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.gridStackTrace.Visibility = Visibility.Visible;

                    var heightAnimation = new DoubleAnimation();
                    heightAnimation.From = this.ActualHeight;
                    double newHeight = this.ActualHeight + 150;
                    heightAnimation.To = newHeight;
                    heightAnimation.Duration = TimeSpan.FromSeconds(0.5);
                    this.BeginAnimation(FrameworkElement.HeightProperty, heightAnimation);
                }));
            }
            else
            {
                Clipboard.SetText(this.GetExceptionDetails(this.Exception));
            }
        }

        /// <summary>
        /// Gets the exception details.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>Joined string</returns>
        private string GetExceptionDetails(Exception exception)
        {
            var properties = exception.GetType()
               .GetProperties();
            var fields = properties
               .Select(property => new
               {
                   Name = property.Name,
                   Value = property.GetValue(exception, null)
               })
               .Select(x => String.Format(
                   "{0} = {1}",
                   x.Name,
                   x.Value != null ? x.Value.ToString() : String.Empty
               ));
            return String.Join("\n", fields);
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
