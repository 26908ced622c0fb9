using System.Windows.Controls;

namespace Brirotro.TelneVia.Custom.CircularProgressBar
{
    /// <summary>
    /// Interaction logic for DownloadElementHideCountdownBar.xaml
    /// </summary>
    public partial class DownloadElementHideCountdownBar : UserControl
    {
        public DownloadElementHideCountdownBar()
        {
            InitializeComponent();
        }
    }
}
