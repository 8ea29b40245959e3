using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Evritra.VantageService.Utilities.LogUtil
{
    /// <summary>
    /// The service's log: each line goes to a file named after the running module, under the
    /// common application data folder, and to the trace listeners. Its members are static; the
    /// class stays open so that the callers' other spelling, LogUtil.Logger, names the same log.
    /// </summary>
    public class Logger
    {
        protected Logger()
        {
        }

        /// <summary>
        /// A line's level, by every name the callers use; a line is kept when CurrentLevel is at
        /// least as verbose as it.
        /// </summary>
        public enum Level
        {
            Fatal = LogLevel.Fatal,
            FATAL = Fatal,
            Error = LogLevel.Error,
            ERROR = Error,
            Warn = LogLevel.Warn,
            WARN = Warn,
            Warning = Warn,
            Info = LogLevel.Info,
            INFO = Info,
            Information = Info,
            Debug = LogLevel.Debug,
            DEBUG = Debug,
            Trace = LogLevel.Trace,
            TRACE = Trace,
            Verbose = Trace
        }

        private static readonly object SyncRoot = new object();

        private static string _logFile = LogPathOf(Process.GetCurrentProcess().ProcessName);

        public static LogLevel CurrentLevel { get; set; } = LogLevel.Trace;

        public static string LogFile => _logFile;

        /// <summary>
        /// Sends the following lines to the log file of the named module.
        /// </summary>
        public static void Setup(string name)
        {
            _logFile = LogPathOf(name);
        }

        public static void Trace(string message) => Log(Level.Trace, message);

        /// <summary>
        /// The trace writer where trace lines are kept, else null, so that callers build a costly
        /// line only when it is kept: Logger.Trace()?.Invoke(...).
        /// </summary>
        public static Action<string> Trace() => CurrentLevel >= LogLevel.Trace ? Trace : (Action<string>)null;

        public static void Debug(string message) => Log(Level.Debug, message);

        public static void Info(string message) => Log(Level.Info, message);

        public static void Warn(string message) => Log(Level.Warn, message);

        public static void Error(string message) => Log(Level.Error, message);

        public static void Fatal(string message) => Log(Level.Fatal, message);

        public static void Log(Exception ex, string message) => Log(Level.Error, message + " " + ex);

        public static void Log(Level level, string message)
        {
            if ((LogLevel)level > CurrentLevel)
            {
                return;
            }
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] [{Environment.CurrentManagedThreadId}] {message}";
            System.Diagnostics.Trace.WriteLine(line);
            try
            {
                lock (SyncRoot)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_logFile));
                    File.AppendAllText(_logFile, line + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // A log that can't be written must not stop the caller.
            }
        }

        private static string LogPathOf(string name)
        {
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", "Vantage", "Logs");
            return Path.Combine(root, name + ".log");
        }
    }
}
