/*
 * Wraps an Office window object as a WPF IWin32Window: the constructor reads the object's Caption
 * through late-bound reflection, then asks user32 FindWindow for a top-level window with that
 * class and title, and Handle returns the result.
 */
using System;
using System.Runtime.InteropServices;
using NLog;
using System.Windows.Interop;

namespace Brirotro.TelneVia.Custom.Helpers
{
    class OfficeWin32Window : IWin32Window
    {
        #region Win32 API class

        [DllImport("user32")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        #endregion


        public IntPtr Handle
        {
            get { return _windowHandle; }
        }

        /// <summary>
        /// holds the outlook window handle
        /// </summary>
        private IntPtr _windowHandle = System.IntPtr.Zero;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="windowObject"></param>
        public OfficeWin32Window(object windowObject)
        {
            // Fetchin' the caption
            string sTitle = windowObject.GetType().InvokeMember("Caption", System.Reflection.BindingFlags.GetProperty, null, windowObject, null).ToString();
            // FindWindow returns zero when no window matches, so Handle may stay zero and callers
            // must tolerate it.
            _windowHandle = FindWindow("rctrl_renwnd32\0", sTitle);
        }
    }        
}
