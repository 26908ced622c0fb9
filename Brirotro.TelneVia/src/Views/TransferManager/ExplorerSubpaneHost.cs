using System.Windows.Forms;
using System.Windows.Forms.Integration;
using AddinExpress.OL;

namespace Brirotro.TelneVia.Views.TransferManager
{
    /// <summary>
    /// The Add-in Express form that shows the transfer manager (WPFSubpaneHostExplorer) in the Outlook explorer.
    /// </summary>
    public class ExplorerSubpaneHost : ADXOlForm
    {
        public ExplorerSubpaneHost()
        {
            WPFSubpaneHostExplorer = new WPFSubpaneHostExplorer();
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = WPFSubpaneHostExplorer });
        }

        public WPFSubpaneHostExplorer WPFSubpaneHostExplorer { get; }
    }
}
