using System;

using Evritra.VantageService.Utilities.LogUtil;

namespace NormeVik.Core.Utils
{
    public static class LoggerUtils
    {
        /// <summary>
        /// Logs the exception if VantageDebugging was enabled.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static void LogStackTraceIfDebug(Exception exception)
        {
#if VANTAGE_DEBUG
            Logger.Log(Logger.Level.Fatal, "Caught exception!");
            Logger.Log(Logger.Level.Trace, exception.GetType());
            Logger.Log(Logger.Level.Debug, exception.Message);
            Logger.Log(Logger.Level.Trace, exception.StackTrace);
            Logger.Log(Logger.Level.Fatal, "OS version build " + Environment.OSVersion.VersionString);
#endif
        }
    }
}
