/*
 * Program entry: writes the log header, parses the arguments and opens an Outlook draft with the
 * resulting paths. Failures are shown to the user in a message box titled by exception kind and
 * logged as errors.
 */
using NLog;
using System;
using System.Windows.Forms;
using Brirotro.VelneDor.Helper;
using Brirotro.VelneDor.Controllers;

namespace Brirotro.VelneDor
{
    static class Program
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The Office COM interop and the WinForms message boxes run on this single-threaded
        /// apartment thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            LogHelper.WriteLogHeader(log);
            log.Trace("Main START");

            try
            {
                var processArgsResult = Controller.ProcessArguments(args);
                // Item1 is not passed on, because CreateMail reads the same flag from Controller's
                // static field.
                Controller.CreateMail(processArgsResult.Item2);
            }
            catch (ArgumentException argEx)
            {
                MessageBox.Show(argEx.Message, "ARGUMENT EXCEPTION", MessageBoxButtons.OK);
                log.Error(argEx, "Exe Argument Exception");
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                MessageBox.Show(comEx.Message, "COM EXCEPTION", MessageBoxButtons.OK);
                log.Error(comEx, "Exe Com Exception");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "EXCEPTION", MessageBoxButtons.OK);
                log.Error(ex, "Exe Exception");
            }

            log.Trace("Main STOP");
        }
    }
}
