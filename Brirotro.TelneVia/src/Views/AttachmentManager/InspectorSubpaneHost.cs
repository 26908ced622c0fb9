using System.Windows.Forms;
using System.Windows.Forms.Integration;
using NLog;
using Brirotro.TelneVia.Windows;

namespace Brirotro.TelneVia.Views.AttachmentManager
{
    /// <summary>
    /// The Add-in Express form of a compose window: it hosts the Attachment-Manager (<see cref="WPFSubpaneHost"/>).
    /// </summary>
    public partial class InspectorSubpaneHost : AddinExpress.OL.ADXOlForm
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public InspectorSubpaneHost()
        {
            InitializeComponent();
            WPFSubPaneHost = new WPFSubpaneHost(this);
            elementHost.Child = WPFSubPaneHost;
        }

        public WPFSubpaneHost WPFSubPaneHost { get; }

        /// <summary>
        /// Whether the Attachment-Manager is shown for the mail, i.e. Cryptshare is activated for it.
        /// </summary>
        public bool IsVisible
        {
            get { return WPFSubPaneHost.DynamicModelAttachmentManager.IsCryptshareActive; }
            set { WPFSubPaneHost.DynamicModelAttachmentManager.IsCryptshareActive = value; }
        }

        /// <summary>
        /// Hides the Attachment-Manager and deactivates Cryptshare for the mail, unless a close condition keeps it activated.
        /// </summary>
        public void CloseAttachmentManagerAndDeactivateCryptshare()
        {
            var condition = WPFSubPaneHost.ControllerMailInspector.CryptshareHasToStayActivated;
            if (condition != null && condition.Condition)
            {
                log.Info("Cryptshare has to stay activated.");
                new WindowConditionDialog(condition).ShowDialog();
                return;
            }

            WPFSubPaneHost.ControllerMailInspector.CancelZipProcess();
            WPFSubPaneHost.ControllerMailInspector.StopCryptshareSend(this);
        }

        #region Component Designer generated code

        private System.ComponentModel.IContainer components = null;
        private ElementHost elementHost;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InspectorSubpaneHost));
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.Name = "elementHost";
            // 
            // InspectorSubpaneHost
            // 
            this.ClientSize = new System.Drawing.Size(300, 400);
            this.Controls.Add(this.elementHost);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "InspectorSubpaneHost";
            this.Text = "Cryptshare";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
