using System.Windows;
using System.Windows.Controls;

namespace Brirotro.TelneVia.Custom.CircularProgressBar
{
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
