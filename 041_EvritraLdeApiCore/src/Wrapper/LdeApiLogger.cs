/*
 * Adapts the ILogger interface to LogUtil.Logger by sending each message to the logging method
 * that matches its level.
 */
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Interfaces;
using Evritra.VantageService.Utilities;

namespace Evritra.LdeApi.Core.Wrapper
{
    public class LdeApiLogger : ILogger
    {
        public void Log(LogLevel level, string message)
        {
            // The six LogLevel cases map one-to-one onto methods of the same name. Any other value
            // matches no case and writes nothing.
            switch (level)
            {
                case LogLevel.Trace:
                    LogUtil.Logger.Trace(message);
                    break;
                case LogLevel.Debug:
                    LogUtil.Logger.Debug(message);
                    break;
                case LogLevel.Info:
                    LogUtil.Logger.Info(message);
                    break;
                case LogLevel.Warn:
                    LogUtil.Logger.Warn(message);
                    break;
                case LogLevel.Error:
                    LogUtil.Logger.Error(message);
                    break;
                case LogLevel.Fatal:
                    LogUtil.Logger.Fatal(message);
                    break;
            };
        }
    }
}
