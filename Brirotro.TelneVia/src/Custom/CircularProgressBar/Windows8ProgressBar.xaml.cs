/*
 * Code-behind for a user control whose constructor just loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brirotro.TelneVia.Custom.CircularProgressBar
{
    /// <summary>
    /// Interaction logic for Windows8ProgressBar.xaml
    /// </summary>
    public partial class Windows8ProgressBar : UserControl
    {
        public Windows8ProgressBar()
        {
            // Loads the paired XAML markup, which builds this control's visual content.
            InitializeComponent();
        }
    }
}
