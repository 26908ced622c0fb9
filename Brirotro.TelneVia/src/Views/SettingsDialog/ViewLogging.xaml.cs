/*
 * Shows whether remote logging is active and displays the client id, reading both from the
 * add-in's RemoteLogging instance. When that instance is null, the constructor stops after
 * InitializeComponent, so no DataContext or handlers are set. When logging is enabled, the
 * translated status text gets the target server URL inserted as a bold run; otherwise a fixed
 * translated text is shown. A non-empty client id makes the label clickable: a click copies the id
 * to the clipboard and flashes the label green for three seconds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using NLog;
using Brirotro.TelneVia.Logging;
using Tomers.WPF.Localization;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;

namespace Brirotro.TelneVia.Views.SettingsDialog
{
    public partial class ViewLogging
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        public string ClientId { get; private set; }
        /// <summary>
        /// Field initializers run before the constructor body, so this value is already set when
        /// the null check runs.
        /// </summary>
        private readonly RemoteLogging _remoteLogging = AddinModule.CurrentInstance.RemoteLogging;

        public ViewLogging()
        {
            InitializeComponent();

            if (_remoteLogging == null)
            {
                return;
            }

            // The ?? operator only replaces null, so an empty ClientId is shown as empty; the
            // label is then disabled further down.
            ClientId = _remoteLogging.ClientId ?? LanguageDictionary.Current.Translate<string>("ClientIdCouldNotBeGeneratedLabel", "Text");
            // XAML bindings such as the ClientId display resolve against this view instance.
            DataContext = this;

            if (_remoteLogging.IsRemoteLoggingEnabled)
            {
                RemoteLoggingEnabled();
            }
            else
            {
                RemoteLoggingDisabled();
            }
        }

        private void ClientIdLabelMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Label label))
            {
                return;
            }

            Clipboard.SetDataObject(label.Content);
            label.Foreground = new SolidColorBrush(Colors.LimeGreen);

            // Timer here is the Windows Forms timer, whose Tick is raised on the UI thread, so the
            // brush can be reset directly. Each click creates its own timer, which stops after its
            // first tick.
            var timer = new Timer {Interval = 3000};
            timer.Tick += (o, args) =>
            {
                label.Foreground = new SolidColorBrush(Colors.Black);
                timer.Stop();
            };
            timer.Start();
        }

        private void RemoteLoggingEnabled()
        {
            ProcessFormattedText();
            if (string.IsNullOrEmpty(_remoteLogging.ClientId))
            {
                IdLabel.IsEnabled = false;
            }
            else
            {
                IdLabel.MouseDown += ClientIdLabelMouseDown;
            }
        }

        private void RemoteLoggingDisabled()
        {
            TextBlock.Text = LanguageDictionary.Current.Translate<string>("RemoteLoggingOffText", "Text");
            if (string.IsNullOrEmpty(_remoteLogging.ClientId))
            {
                IdLabel.IsEnabled = false;
            }
            else
            {
                IdLabel.MouseDown += ClientIdLabelMouseDown;
            }
        }

        private void ProcessFormattedText()
        {
            try
            {
                // The translation is split on the literal "{0}". For example, "Sent to {0} daily"
                // yields ["Sent to ", " daily"], and the first and last pieces surround the bold
                // URL run.
                var splittedString = LanguageDictionary.Current.Translate<string>("RemoteLoggingOnText", "Text")
                    .Split(new[] {"{0}"}, StringSplitOptions.None);
                
                TextBlock.Inlines.Add(splittedString.First());
                TextBlock.Inlines.Add(new Run(_remoteLogging.TargetServerUrl) {FontWeight = FontWeights.Bold});
                TextBlock.Inlines.Add(splittedString.Last());
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Could not build formatted info text.");
                // Assigning Text replaces any inlines added before the exception, so the fallback
                // is plain unformatted text containing the URL.
                TextBlock.Text = string.Format(LanguageDictionary.Current.Translate<string>("RemoteLoggingOnText", "Text"), _remoteLogging.TargetServerUrl);
            }
        }
    }
}
