using System.Windows.Controls;

namespace Brirotro.TelneVia.Views.QuickRecovery
{
    /// <summary>
    /// Interaction logic for ViewClientInformation.xaml.
    /// </summary>
    public partial class ViewClientInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewClientInformation"/> class.
        /// </summary>
        public ViewClientInformation()
        {
            // Builds the controls declared in the XAML; fields named in the markup stay null until
            // this runs.
            InitializeComponent();
        }
    }
}
