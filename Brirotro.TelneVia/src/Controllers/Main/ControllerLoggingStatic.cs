/*
 * Translates the add-in's own log level values into NLog levels and applies them while the program
 * runs. A stored number is first turned into the enum by MapLogLevel, with Trace as the fallback
 * for numbers that have no member. SetLogging then maps that enum to an NLog level and applies it
 * to the first rule of the active configuration. A level that cannot be mapped throws inside the
 * mapping, which SetLogging catches and logs, leaving the configuration untouched.
 */
using System;
using System.Linq;
using NLog;
using NLog.Config;
using Exception = System.Exception;
using LogLevel = NLog.LogLevel;

namespace Brirotro.TelneVia.Controllers.Main
{
    internal class ControllerLoggingStatic
    {
        #region Fields

        private static readonly ILogger log = LogManager.GetCurrentClassLogger();

        #endregion

        #region General Methods

        /// <summary>
        /// Method is used to change the log level during plugin runtime.
        /// </summary>
        /// <param name="logLevel">CryptshareLogLevel.</param>
        internal static void SetLogging(CryptshareLogLevel logLevel)
        {
            log.Info($"Setting log level to '{logLevel.ToString()}'...");

            try
            {
                var nLogLogLevel = MapCryptshareLogLevelToNlogLogLevel(logLevel);

                log.Debug($"Setting log level ({logLevel.ToString()}) for logging rule...");
                // The range runs from the mapped level up to Fatal, so choosing Warn enables Warn,
                // Error and Fatal while Trace, Debug and Info are suppressed. Only the first rule
                // is changed; First throws when no rule exists, which the catch below logs.
                LogManager.Configuration.LoggingRules.First().SetLoggingLevels(nLogLogLevel, LogLevel.Fatal);

                log.Debug("Reconfiguring existing logger...");
                // Loggers that already exist keep their old level settings until this call makes
                // them re-read the changed rule.
                LogManager.ReconfigExistingLoggers();
            }
            catch (Exception ex)
            {
                log.Error(ex, $"Failed to set the log level ({logLevel})!");
            }
        }

        /// <summary>
        /// Method is used to map the log level number to CryptshareLogLevel.
        /// </summary>
        /// <param name="logLevelNumber">Number of log level.</param>
        /// <returns>CryptshareLogLevel enum.</returns>
        internal static CryptshareLogLevel MapLogLevel(int logLevelNumber)
        {
            // IsDefined only accepts a number equal to a declared member, so a number with no
            // matching member falls through to the Trace fallback instead of producing an
            // undefined enum value.
            if (Enum.IsDefined(typeof(CryptshareLogLevel), logLevelNumber))
            {
                return (CryptshareLogLevel) logLevelNumber;
            }
            else
            {
                log.Warn($"Log level number '{logLevelNumber}' has no equivalent in {nameof(CryptshareLogLevel)}. {nameof(CryptshareLogLevel.Trace)} will be the fall back result!");
                return CryptshareLogLevel.Trace;
            }
        }

        /// <summary>
        /// Method is used to map CryptshareLogLevel to NLog LogLevel.
        /// </summary>
        /// <param name="csLogLevel">CryptshareLogLevel.</param>
        /// <returns>NLog LogLevel. Will return a Trace if nothing is possible.</returns>
        internal static LogLevel MapCryptshareLogLevelToNlogLogLevel(CryptshareLogLevel csLogLevel)
        {
            switch (csLogLevel)
            {
                case CryptshareLogLevel.Off:
                    return LogLevel.Off;
                case CryptshareLogLevel.Trace:
                    return LogLevel.Trace;
                case CryptshareLogLevel.Debug:
                    return LogLevel.Debug;
                case CryptshareLogLevel.Info:
                    return LogLevel.Info;
                case CryptshareLogLevel.Warn:
                    return LogLevel.Warn;
                case CryptshareLogLevel.Error:
                    return LogLevel.Error;
                default:
                    // Any enum value without a case here throws; when called from SetLogging the
                    // exception is caught there before any rule is changed.
                    throw new ArgumentOutOfRangeException(nameof(csLogLevel), csLogLevel, "Failed to map the log level!");
            }
        }

        #endregion
    }
}
