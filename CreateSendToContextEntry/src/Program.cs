/*
 * Adds an entry to the Windows Send To menu that starts an executable placed beside this program.
 * Main takes the shortcut's file name from the installed UI language, builds its path under the
 * user's roaming SendTo folder, and passes it with the executable and icon paths to
 * CreateShortcut, which writes the .lnk file through the Windows Script Host COM object. Any
 * exception is written to the event log as a warning instead of escaping Main.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using IWshRuntimeLibrary;

namespace CreateSendToContextEntry
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                string description;
                // Uses the operating system's install language, not the user's current UI culture.
                // Unlisted languages get English. The chosen text also becomes the .lnk file name,
                // so it is the label shown in Send To; for example "fr" gives "Envoyer avec
                // VALRENOR secure. share..lnk".
                switch (CultureInfo.InstalledUICulture.TwoLetterISOLanguageName)
                {
                    case "de":
                        description = "Mit VALRENOR secure. share. senden";
                        break;
                    case "es":
                        description = "Enviar con VALRENOR secure. share.";
                        break;
                    case "fr":
                        description = "Envoyer avec VALRENOR secure. share.";
                        break;
                    case "it":
                        description = "Invia con VALRENOR secure. share.";
                        break;
                    case "nl":
                        description = "Verzenden met VALRENOR secure. share.";
                        break;
                    case "pt":
                        description = "Enviar com VALRENOR secure. share.";
                        break;
                    case "sv":
                        description = "Sänd med VALRENOR secure. share.";
                        break;
                    default:
                        description = "Send with VALRENOR secure. share.";
                        break;
                }

                string linkTarget = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                                    @"\Microsoft\Windows\SendTo\" +
                                    description + @".lnk";
                string linkSource = GetAssemblyDirectory + @"\Brirotro.VelneDor.exe";
                // Stays English in every language; only the file name is localized.
                string linkDescription = "Send with VALRENOR secure. share.";
                string iconLocation = GetAssemblyDirectory + @"\logo_valrenor_64x64_blue.ico";

                CreateShortcut(linkTarget, linkSource, linkDescription, iconLocation);
            }
            catch (Exception ex)
            {
                // Only the message is logged, not the stack trace.
                EventLog.WriteEntry("CreateSendToContextEntry", ex.Message, EventLogEntryType.Warning);
            }
        }

        private static void CreateShortcut(string linkTarget, string linkSource, string linkDescription, string iconLocation)
        {
            var shell = new WshShellClass();
            // If the cast yields null, the method returns without creating a shortcut and without
            // an error.
            var shortcut = shell.CreateShortcut(linkTarget) as IWshShortcut;

            if (shortcut == null)
            {
                return;
            }

            shortcut.TargetPath = linkSource;
            // WSH style 1 opens the target in a normal window.
            shortcut.WindowStyle = 1;
            shortcut.Description = linkDescription;
            shortcut.IconLocation = iconLocation;

            // Writes the file and replaces any shortcut already at that path.
            shortcut.Save();
        }

        public static string GetAssemblyDirectory
        {
            get
            {
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }
    }
}
