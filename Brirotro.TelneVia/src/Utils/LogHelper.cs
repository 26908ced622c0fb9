using System;
using Cryptshare.API;
using Brirotro.TelneVia.Controllers.Main;

namespace Brirotro.TelneVia.Utils
{
    /// <summary>
    /// Maps the log levels of the Cryptshare server and of NLog onto each other and onto the add-in's.
    /// </summary>
    public static class LogHelper
    {
        public static CryptshareLogLevel ToCsoLogLevel(ServerLogLevel level)
        {
            return (CryptshareLogLevel)Enum.Parse(typeof(CryptshareLogLevel), level.ToString());
        }

        public static ServerLogLevel ToCryptshareLevel(this NLog.LogLevel level)
        {
            if (level == NLog.LogLevel.Trace) return ServerLogLevel.Trace;
            if (level == NLog.LogLevel.Debug) return ServerLogLevel.Debug;
            if (level == NLog.LogLevel.Info) return ServerLogLevel.Info;
            if (level == NLog.LogLevel.Warn) return ServerLogLevel.Warn;
            if (level == NLog.LogLevel.Off) return ServerLogLevel.Off;
            return ServerLogLevel.Error;
        }
    }
}
