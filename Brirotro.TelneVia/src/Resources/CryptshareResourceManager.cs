using Brirotro.TelneVia.Views.AttachmentManager;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Brirotro.TelneVia.Resources {
    /// <summary>
    /// The resource manager.
    /// </summary>
    public class CryptshareResourceManager {
        private ComponentResourceManager _componentResourceManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="CryptshareResourceManager"/> class.
        /// </summary>
        public CryptshareResourceManager() {
            this._componentResourceManager = new ComponentResourceManager(typeof(InspectorSubpaneHost));
        }

        /// <summary>
        /// Gets the window icon for the main window.
        /// </summary>
        public ImageSource CryptShareWindowIcon {
            get {
                using (var icon = (System.Drawing.Icon)(this._componentResourceManager.GetObject("$this.Icon"))) {
                    return Imaging.CreateBitmapSourceFromHIcon(
                              icon.Handle,
                              Int32Rect.Empty,
                              BitmapSizeOptions.FromEmptyOptions());
                }
            }
        }
    }
}
