/*
 * Writes a block of environment details to the given logger, framed by two separator lines:
 * assembly version, program path, Windows account, culture and date format, OS version and
 * edition, processor architecture and terminal-server state. Any exception is swallowed and logged
 * at Trace level, so writing the header never stops the caller, though lines after the failure are
 * skipped.
 */
using NLog;
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using SharedResources;
using static System.Environment;

namespace Brirotro.VelneDor.Helper
{
    class LogHelper
    {
        public static void WriteLogHeader(Logger log)
        {
            try
            {
                log.Info(@"+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
                log.Info("OfficeShare exe version: {0}", LibHelper.GetAssemblyVersion(System.Reflection.Assembly.GetExecutingAssembly()));
                log.Info("OfficeShare exe program path: {0}", LibHelper.GetProgPath());
                log.Info("Domain/User: {0}", WindowsIdentity.GetCurrent().Name);
                var culture = Thread.CurrentThread.CurrentCulture;
                log.Info("System culture: {0}, which is {1}", culture, culture.EnglishName);
                // Formats DateTime.MinValue as a sample, e.g. "1/1/0001 12:00:00 AM" under en-US.
                log.Info("System date format: {0}, example: {1}",
                                    culture.DateTimeFormat.ShortDatePattern, default(DateTime).ToString(culture));
                log.Info("Windows version number (Major.Minor.Build.RevisionVersion): {0}", OSVersionInfo.VersionString);
                log.Info("Windows version name (edition): {0} ({1})", OSVersionInfo.Name, OSVersionInfo.Edition);
                // Reads the machine-level variable. A value starting with "x86" is reported as
                // 32-bit, and anything else, such as AMD64, as 64-bit. If the variable is absent,
                // archi is null and the call throws into the catch below.
                var archi = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE",
                    EnvironmentVariableTarget.Machine);
                log.Info("Windows Architecture: {0}", archi.StartsWith("x86") ? "32Bit" : "64bit");
                log.Info("TerminalserverSession: {0}", SystemInformation.TerminalServerSession);
                log.Info(@"+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");
            }
            catch (Exception ex)
            {
                log.Trace(ex, "Exception in WriteTraceFileHeader");
            }
        }
    }
}
