/*
 * Turns an exception into a localized error window and shows it. The message text is chosen by
 * exception type: server and client exceptions get a translation looked up by a key built from
 * their error code, exceptions of the custom type get no message from here, and any other type
 * keeps the message passed by the caller. The window is shown through its dispatcher. Any failure
 * while building or queuing the window is logged and swallowed, so the caller never receives a
 * second exception.
 */
using System;
using Cryptshare.API;
using NLog;
using Newtonsoft.Json;
using Brirotro.TelneVia.Custom;
using Brirotro.TelneVia.ViewModels;
using Brirotro.TelneVia.Windows;
using Tomers.WPF.Localization;

namespace Brirotro.TelneVia.Controllers.Main
{
    internal class ControllerExceptionsStatic
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        public static void ProcessException(Exception exception, string message = null)
        {
            log.Error(exception, "INCOMING CRYPTSHARE EXCEPTION TO PROCESS");

            try
            {
                WindowException winEx;
                
                log.Error(message, exception);

                if (exception is CryptshareServerException)
                {   
                    // The key is the prefix plus the numeric code, so a server code of 5 looks up
                    // "ServerException_5" in the "Text" entries of the current language
                    // dictionary.
                    var translationKey = "ServerException_" + (exception as CryptshareServerException).Code.ToString();
                    message = LanguageDictionary.Current.Translate<string>(translationKey, "Text");
                    winEx = new WindowException(exception, message);
                }
                else if (exception is ClientException)
                {
                    var translationKey = "ClientException_" + (exception as ClientException).Code.ToString();
                    message = LanguageDictionary.Current.Translate<string>(translationKey, "Text");

                    // Here we want to shown a different translation message
                    if ((exception as ClientException).Code == -1)
                    {
                        message = LanguageDictionary.Current.Translate<string>("ClientException_minus1", "Text");
                    }

                    winEx = new WindowException(exception, message);
                }
                else if (exception is CustomException)
                {
                    // The message argument, including any text the caller passed in, is dropped
                    // for this type.
                    winEx = new WindowException(exception, null);
                }
                else
                {
                    winEx = new WindowException(exception, message);
                }

                // BeginInvoke queues ShowDialog on the window's dispatcher, so this method returns
                // without waiting for the dialog to close.
                winEx?.Dispatcher.BeginInvoke(new Action(() => { winEx.ShowDialog(); }));

            }
            catch (Exception processException)
            {
                log.Error(processException, "ERROR WHILE PROCESSING CRYPTSHARE EXCEPTION");
            }
        }
    }
}
