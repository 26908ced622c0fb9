/*
 * Shows a dialog telling the user that a condition blocked enabling or disabling something,
 * centred over the Outlook inspector that was active when the dialog was built. The constructor
 * picks a localized header and description from the condition type, adds the dialog to the shared
 * ConditionDialogList and captures the inspector. The Loaded handler uses that inspector to place
 * the window. The button handler takes the dialog out of the list and releases the inspector's COM
 * reference before closing.
 */
using System.Windows;
using Microsoft.Office.Interop.Outlook;
using Brirotro.TelneVia.Custom.Helpers;
using Brirotro.TelneVia.Models.TransferDialog;
using Brirotro.TelneVia.Resources;
using Brirotro.TelneVia.Themes;

namespace Brirotro.TelneVia.Windows
{
    public partial class WindowConditionDialog : Window
    {
        /// <summary>
        /// Gets the Microsoft.Office.Interop.Outlook.Inspector which is the current state in Outlook
        /// </summary>
        /// <value>The responsible inspector.</value>
        public Inspector ResponsibleInspector { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowConditionDialog"/> class.
        /// </summary>
        /// <param name="condition">The condition.</param>
        public WindowConditionDialog(Custom.ConditionResultValue condition)
        {
            InitializeComponent();
            DataContext = condition.Message;
            Icon = new CryptshareResourceManager().CryptShareWindowIcon;

            // Only the two known condition types get translated text; any other type keeps the
            // header from the markup and shows a fixed English description.
            if (condition.ConditionType == Custom.ConditionType.CantActivateCondition)
            {
                lbHeader.Content = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("ConditionDialogEnabledHeader", nameof(lbHeader.Content));
                tbDiscription.Text = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("ConditionDialogEnableInfoMsg", nameof(tbDiscription.Text));
            }
            else if (condition.ConditionType == Custom.ConditionType.CantDeactivateCondition)
            {
                lbHeader.Content = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("ConditionDisableDialogHeader", nameof(lbHeader.Content));
                tbDiscription.Text = Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("ConditionDialogDisableInfoMsg", nameof(tbDiscription.Text));
            }
            else
            {
                tbDiscription.Text = "Condition type was not defined.";
            }
           
            // Captured here so the dialog stays tied to the inspector that was active when it was
            // created; the Loaded handler uses it for positioning and Button_Click releases it.
            ResponsibleInspector = AddinModule.CurrentInstance.OutlookApp.ActiveInspector();
            DynamicModelInspectorAssignement.Instance.ConditionDialogList.Add(this);

            Loaded += (c, d) =>
            {
                // Centres the window on the inspector and then scales by the DPI factor: an
                // inspector at Left 100 and Width 800 with a 400-wide window gives (100 + 400) -
                // 200 = 300 before scaling.
                this.Left = ((ResponsibleInspector.Left + ResponsibleInspector.Width / 2) - this.Width / 2) * UIHelper.CalculateDpiScaleFactor();
                this.Top = ((ResponsibleInspector.Top + ResponsibleInspector.Height / 2) - this.Height / 2) * UIHelper.CalculateDpiScaleFactor();
            };
            ThemeChanger.Instance.ChangeTheme(this);
        }

        /// <summary>
        /// Handles the Click event of the Button control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog leaves the shared list before it closes, and the inspector is released
            // only after this point because nothing later in the dialog reads it.
            DynamicModelInspectorAssignement.Instance.ConditionDialogList.Remove(this);
            if (this.ResponsibleInspector != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ResponsibleInspector);
            }

            Close();
        }
    }
}
