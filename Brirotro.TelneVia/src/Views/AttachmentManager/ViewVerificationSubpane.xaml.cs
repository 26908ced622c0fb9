using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.AttachmentManager;

namespace Brirotro.TelneVia.Views.AttachmentManager
{
    /// <summary>
    /// Input of the verification code that the sender got by e-mail.
    /// </summary>
    public partial class ViewVerificationSubpane : UserControl
    {
        public ViewVerificationSubpane()
        {
            InitializeComponent();
            CommandBindings.Add(new CommandBinding(CustomCommands.StoreCodeCommand, CustomCommands.ExecuteStoreCodeCommand, CustomCommands.CanExecuteStoreCodeCommand));
        }
    }
}
