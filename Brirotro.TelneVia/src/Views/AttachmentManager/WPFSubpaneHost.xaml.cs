using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brirotro.TelneVia.Commands.AttachmentManager;
using Brirotro.TelneVia.Controllers.AttachmentManager;
using Brirotro.TelneVia.Models;
using Brirotro.TelneVia.Models.Main;
using Brirotro.TelneVia.Services;
using Brirotro.TelneVia.Themes;

namespace Brirotro.TelneVia.Views.AttachmentManager
{
    /// <summary>
    /// The Attachment-Manager of a compose window: the files to send with Cryptshare.
    /// </summary>
    public partial class WPFSubpaneHost : UserControl
    {
        private readonly InspectorSubpaneHost _form;
        private bool _isClientVerified;

        public WPFSubpaneHost(InspectorSubpaneHost form)
        {
            InitializeComponent();
            _form = form;
            DynamicModelAttachmentManager = new DynamicModelAttachmentManager();
            ControllerMailInspector = new ControllerMailInspector(this, DynamicDataModelSettings.Instance, PersistentDataModelUserSettings.Instance, new CryptshareService());
            DataContext = DynamicModelAttachmentManager;
            BindCommands();
            ThemeChanger.Instance.ChangeTheme(this);
        }

        public DynamicModelAttachmentManager DynamicModelAttachmentManager { get; }

        public ControllerMailInspector ControllerMailInspector { get; }

        /// <summary>
        /// Whether the Cryptshare server has verified this client; until then the verification code can be entered.
        /// </summary>
        public bool IsClientVerified
        {
            get { return _isClientVerified; }
            set
            {
                _isClientVerified = value;
                VerificationSubpane.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void BindCommands()
        {
            CommandBindings.Add(new CommandBinding(CustomCommands.OpenFileDialogCommand, CustomCommands.ExecuteOpenFileDialogCommand, CustomCommands.CanExecuteOpenFileDialogCommand));
            lvAttachments.CommandBindings.Add(new CommandBinding(CustomCommands.RemoveSelectedAttachmentsCommand, CustomCommands.ExecuteRemoveSelectedAttachmentsCommand, CustomCommands.CanExecuteRemoveSelectedAttachmentsCommand));
        }

        private void RemoveAttachmentButton_Loaded(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            if (button.CommandBindings.Count == 0)
            {
                button.CommandBindings.Add(new CommandBinding(CustomCommands.RemoveAttachmentCommand, CustomCommands.ExecuteRemoveAttachmentCommand, CustomCommands.CanExecuteRemoveAttachmentCommand));
            }
        }

        private void UserControl_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(DataFormats.FileDrop) is string[] pathes)
            {
                ControllerMailInspector.DropFilesToAttachmentManager(pathes.ToList());
            }
        }

        private void SendWithCryptshareButton_Click(object sender, RoutedEventArgs e)
        {
            ControllerMailInspectorStatic.SendWithCryptshareButtonPressed(AddinModule.CurrentInstance.adxOlFormsCollection_mailInspector, _form);
        }

        private void CancelZipButton_Click(object sender, RoutedEventArgs e)
        {
            ControllerMailInspector.CancelZipProcess();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _form.CloseAttachmentManagerAndDeactivateCryptshare();
        }
    }
}
