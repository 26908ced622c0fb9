/*
 * Code-behind for a transfer-size indicator whose content comes entirely from its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Brirotro.TelneVia.Custom.TransferDialog
{
    /// <summary>
    /// Interaction logic for TransferSizeIndicator.xaml
    /// </summary>
    public partial class TransferSizeIndicator : UserControl
    {
        /// <summary>
        /// Silences an analyzer rule against constructors on controls hosted in dockable views, so
        /// InitializeComponent can run here.
        /// </summary>
        [SuppressMessage("AddinExpress.SyntaxKit", "ADXSK005:SyntaxKit: Avoid constructors for an AddinExpress.OL.AddinExpressDockableView object or for "
        + "an UserControl object used as a content for AddinExpress.OL.AddinExpressDockableView.", Justification = "<Pending>")]
        public TransferSizeIndicator()
        {
            InitializeComponent();
        }
    }
}
