using System.Windows.Controls;

namespace Brirotro.TelneVia.Views.QuickRecovery
{
    /// <summary>
    /// Interaction logic for ViewScratchRecovery.xaml.
    /// </summary>
    public partial class ViewScratchRecovery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewScratchRecovery"/> class.
        /// </summary>
        public ViewScratchRecovery()
        {
            // Builds the controls declared in the XAML; fields named in the markup stay null until
            // this runs.
            InitializeComponent();
        }
    }
}
