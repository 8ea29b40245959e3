namespace Evritra.VantageService.Utilities.LogUtil
{
    /// <summary>
    /// How much the log keeps, from the fewest lines to the most.
    /// </summary>
    public enum LogLevel
    {
        Fatal,
        FATAL = Fatal,
        Error,
        ERROR = Error,
        Warn,
        WARN = Warn,
        Warning = Warn,
        Info,
        INFO = Info,
        Information = Info,
        Debug,
        DEBUG = Debug,
        Trace,
        TRACE = Trace
    }
}
