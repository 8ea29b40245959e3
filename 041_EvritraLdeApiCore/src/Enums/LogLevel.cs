namespace Evritra.LdeApi.Core.Enums
{
    ///<summary>
    /// Represents LFARE loggin levels. TRACE shows log messages with the highest verbosity.
    /// FATAL shows only the FATAL messages. NONE isn't used for logging.
    ///</summary>
    public enum LogLevel
    {
        /// <summary>
        /// Most detailed logging level
        /// </summary>
        Trace,
        /// <summary>
        /// Intended for retrospective use, determining how code executed
        /// or what it doing
        /// </summary>
        Debug,
        /// <summary>
        /// High-level information, broad strokes on application code pubic method execution
        /// </summary>
        Info,
        /// <summary>
        /// Non-critical unexpected behavior, incorrect use of the API, etc.
        /// </summary>
        Warn,
        /// <summary>
        /// User contained application error. Something unintended went wrong but
        /// the application can still continue to execute.
        /// </summary>
        Error,
        /// <summary>
        /// Unrecoverable application error due to programming logic flaw. Application 
        /// process is terminated at this point.
        /// </summary>
        Fatal,
        /// <summary>
        /// Don't log at all
        /// </summary>
        None,
        // The callers' upper-case names for the same levels
        TRACE = Trace,
        DEBUG = Debug,
        INFO = Info,
        WARN = Warn,
        ERROR = Error,
        FATAL = Fatal
    }
}
