/*
 * Adapts the LDE core ILogger interface to the static Logger by sending each LogLevel to the
 * Logger method of the same name.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using LogLevel = Evritra.LdeApi.Core.Enums.LogLevel;

namespace NormeVik.LdeApi.Manager.Wrappers
{
    public class LdeApiLogger : Evritra.LdeApi.Core.Interfaces.ILogger
    {
        public void Log(LogLevel level, string message)
        {
            Dictionary<LogLevel, Action<string>> logLevelActionMap = new Dictionary<LogLevel, Action<string>>()
            {
                {LogLevel.TRACE, Logger.Trace },
                {LogLevel.DEBUG, Logger.Debug },
                {LogLevel.INFO, Logger.Info },
                {LogLevel.WARN, Logger.Warn },
                {LogLevel.ERROR, Logger.Error },
                {LogLevel.FATAL, Logger.Fatal }
            };

            // Messages at a level that is not in the map are dropped without error.
            if (!logLevelActionMap.ContainsKey(level))
            {
                return;
            }

            logLevelActionMap[level](message);
        }
    }
}
