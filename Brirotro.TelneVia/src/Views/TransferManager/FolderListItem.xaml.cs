/*
 * Code-behind for a WPF user control that adds no logic beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace Brirotro.TelneVia.Views.TransferManager
{
    /// <summary>
    /// Interaktionslogik für FolderListItem.xaml
    /// </summary>
    public partial class FolderListItem : UserControl
    {
        public FolderListItem()
        {
            // Builds the XAML-declared elements; until this runs, the control has no content.
            InitializeComponent();
        }
    }
}
