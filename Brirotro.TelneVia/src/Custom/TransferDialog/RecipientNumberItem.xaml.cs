/*
 * Code-behind for one selectable recipient number in the transfer dialog. It hands its load,
 * unload and check-box events to the static ControllerViewNumberSelection, which holds the
 * selection logic.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.Controllers.TransferDialog;
using Brirotro.TelneVia.Custom.Helpers;

namespace Brirotro.TelneVia.Custom.TransferDialog
{
    /// <summary>
    /// Interaction logic for RecipientNumberItem.xaml
    /// </summary>
    public partial class RecipientNumberItem : UserControl
    {
        [SuppressMessage("AddinExpress.SyntaxKit", "ADXSK005:SyntaxKit: Avoid constructors for an AddinExpress.OL.AddinExpressDockableView object or for "
        + "an UserControl object used as a content for AddinExpress.OL.AddinExpressDockableView.", Justification = "<Pending>")]
        public RecipientNumberItem()
        {
            InitializeComponent();
        }

        private void SelectCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // The sender is the check box, so the code walks up the visual tree to find the
            // enclosing RecipientNumberItem before calling the controller.
            ControllerViewNumberSelection.ManageCheckBoxSelection(UIHelper.FindVisualParent<RecipientNumberItem>(sender as UIElement), e);
        }

        private void RecipientNumberItem_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Load and unload pass the item itself rather than the event sender.
            ControllerViewNumberSelection.UpdateSelectedTelephoneNumber(this);
        }

        private void RecipientNumberItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            ControllerViewNumberSelection.InitiateNumberItem(this);
        }
    }
}
