/*
 * Code-behind for a tooltip user control whose look comes entirely from its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Brirotro.TelneVia.Custom.ToolTip
{
    /// <summary>
    /// Interaction logic for CustomToolTip.xaml
    /// </summary>
    public partial class CustomToolTip : UserControl
    {
        [SuppressMessage("AddinExpress.SyntaxKit", "ADXSK005:SyntaxKit: Avoid constructors for an AddinExpress.OL.AddinExpressDockableView object or for "
        + "an UserControl object used as a content for AddinExpress.OL.AddinExpressDockableView.", Justification = "<Pending>")]
        public CustomToolTip()
        {
            // Builds the visual tree declared in the XAML; named elements stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
