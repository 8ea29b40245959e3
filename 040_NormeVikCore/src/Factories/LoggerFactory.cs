/*
 * Static logging helpers that tag each message with a type name and the calling member before
 * passing it to the shared Logger. Every public level method forwards to the private Log, which
 * builds the prefix. The compiler fills in the caller name unless one is passed in.
 */
using System.Runtime.CompilerServices;

using Evritra.VantageService.Utilities.LogUtil;

namespace NormeVik.Core.Factories
{
    public static class LoggerFactory
    {
        /// <summary>
        /// The prefix format is [TypeName::Member] - message; for example, Info&lt;Foo&gt;("ready")
        /// called from Start logs "[Foo::Start] - ready".
        /// </summary>
        private static void Log<T>(Logger.Level level, string message, [CallerMemberName] string caller = "")
        {
            string className = typeof(T).Name;
            Logger.Log(level, $"[{className}::{caller}] - {message}");
        }

        public static void Trace<T>(string request, [CallerMemberName] string recentMethodName = "") => Log<T>(Logger.Level.Trace, request, recentMethodName);
        public static void Debug<T>(string message, [CallerMemberName] string recentMethodName = "") => Log<T>(Logger.Level.Debug, message, recentMethodName);
        public static void Info<T>(string message, [CallerMemberName] string recentMethodName = "") => Log<T>(Logger.Level.Info, message, recentMethodName);
        public static void Warn<T>(string message, [CallerMemberName] string recentMethodName = "") => Log<T>(Logger.Level.Warn, message, recentMethodName);
        public static void Error<T>(string message, [CallerMemberName] string recentMethodName = "") => Log<T>(Logger.Level.Error, message, recentMethodName);
        /// <summary>
        /// Only the exception's Message is appended, not its stack trace. The caller name is passed
        /// on, so the log names the original caller rather than this overload.
        /// </summary>
        public static void Error<T>(string message, System.Exception ex, [CallerMemberName] string recentMethodName = "") => Error<T>($"{message}: {ex.Message}", recentMethodName);
        public static void Fatal<T>(string message, [CallerMemberName] string recentMethodName = "") => Log<T>(Logger.Level.Fatal, message, recentMethodName);
    }
}
