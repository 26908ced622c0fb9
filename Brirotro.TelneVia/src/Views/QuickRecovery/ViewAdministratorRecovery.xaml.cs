using System.Windows;
using System.Windows.Controls;
using Brirotro.TelneVia.ViewModels;

namespace Brirotro.TelneVia.Views.QuickRecovery
{
    /// <summary>
    /// Interaction logic for ViewAdministratorRecovery.xaml.
    /// </summary>
    public partial class ViewAdministratorRecovery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewAdministratorRecovery"/> class.
        /// </summary>
        public ViewAdministratorRecovery()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fired when the WebBrowser was loaded.
        /// </summary>
        /// <param name="sender"><inheritdoc /></param>
        /// <param name="e"><inheritdoc /></param>
        private void WebBrowser_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is WebBrowser webBrowser && ((WindowQuickRecoveryViewModel)DataContext).AdminInformation != null)
            {
                webBrowser.NavigateToString(((WindowQuickRecoveryViewModel)DataContext).AdminInformation);
            }
        }
    }
}
