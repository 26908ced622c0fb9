using System.Windows.Controls;

namespace Brirotro.TelneVia.Views.QuickRecovery
{
    /// <summary>
    /// Interaction logic for ViewClientRecovery.xaml.
    /// </summary>
    public partial class ViewClientRecovery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewClientRecovery"/> class.
        /// </summary>
        public ViewClientRecovery()
        {
            // Builds the controls declared in the XAML; fields named in the markup stay null until
            // this runs.
            InitializeComponent();
        }
    }
}
