using System.Windows.Controls;

namespace Brirotro.TelneVia.Views.TransferDialog
{
    /// <summary>
    /// Base class for all UserControls.
    /// </summary>
    public class UserControlBase : UserControl
    {
        /// <summary>
        /// XAML can only create derived controls through this public parameterless constructor.
        /// </summary>
        public UserControlBase()
        {
        }

        private void StandardBindings()
        {
        }
    }
}
