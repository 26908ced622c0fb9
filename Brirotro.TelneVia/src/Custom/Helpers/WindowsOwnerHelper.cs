using System.Windows;
using System.Windows.Interop;
using NLog;

namespace Brirotro.TelneVia.Custom.Helpers
{

    public class WindowsOwnerHelper
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shows a WPF panel/window as Dialog with the Outlook window as the owner for the WPF Window
        /// </summary>
        /// <param name="windowToShow">WPF Window</param>
        public static void ShowDialogWPFWinWithOutlookWindowsOwner(Window windowToShow)
        {
            log.Debug("Start to show dialog WPF win with outlook windows owner...");
            bool shown = false;
            try
            {
                dynamic activeWindow = AddinModule.CurrentInstance.OutlookApp.ActiveWindow();
                OfficeWin32Window win32Wrapper = new OfficeWin32Window(activeWindow);

                //make WPF window dependent on Office window (thanks to this approach WPF window is always visible on top of Office application
                new WindowInteropHelper(windowToShow).Owner = win32Wrapper.Handle;
                shown = true;
                windowToShow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                log.Warn(ex,"Failed to show dialog WPFWin with outlook windows owner!");
                if (!shown)
                {
                    windowToShow.ShowDialog();
                }
            }
        }
    }
}
