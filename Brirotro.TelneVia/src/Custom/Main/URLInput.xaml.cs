using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Controllers.Main;
using Brirotro.TelneVia.Models.Main;

namespace Brirotro.TelneVia.Custom.Main
{
    /// <summary>
    /// The server URL of an account (configuration wizard, settings dialog); each change checks whether the server answers.
    /// </summary>
    public partial class URLInput : UserControl
    {
        public URLInput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks the entered server; the wizard's Next and OK ask the result (DynamicDataModelSystemState.ServerAvailability).
        /// Also called with null, null when the proxy was changed.
        /// </summary>
        public void tbUrlInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            DynamicDataModelSystemState.Instance.ServerAvailability = false;
            CommandManager.InvalidateRequerySuggested();

            // the port is taken from the URL by the check
            ControllerServerIOStatic.CheckServerAvailabilityAsync(tbUrlInput.Text, 443, callback: (available, compatible, redirected, message, licenseInfo) =>
            {
                tbUrlState.Text = available ? string.Empty : message;
                CommandManager.InvalidateRequerySuggested();
            });
        }
    }
}
