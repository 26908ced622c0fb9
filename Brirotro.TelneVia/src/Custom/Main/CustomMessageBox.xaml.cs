/*
 * Builds the message box user control from its XAML markup and then hands it to the shared theme
 * changer.
 */
using Brirotro.TelneVia.Themes;
using System.Windows.Controls;

namespace Brirotro.TelneVia.Custom.Main
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : UserControl
    {
        public CustomMessageBox()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the control's XAML content is already loaded when
            // it is passed to the theme changer.
            ThemeChanger.Instance.ChangeTheme(this);
        }

    }
}
