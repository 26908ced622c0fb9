using System.Windows.Controls;

namespace Brirotro.TelneVia.Custom.TransferManager.Upload
{
    /// <summary>
    /// Interaction logic for WindowsCredentialsInput.xaml
    /// The plane that reveals the transfer password after the Windows logon (ControllerTransferManagerStatic.ShowCredentialsDialog).
    /// </summary>
    public partial class WindowsCredentialsInput : UserControl
    {
        public WindowsCredentialsInput()
        {
            InitializeComponent();
        }
    }
}
