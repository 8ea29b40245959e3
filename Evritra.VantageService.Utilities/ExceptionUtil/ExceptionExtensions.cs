using System;
using System.Globalization;
using System.Threading;

namespace Evritra.VantageService.Utilities.ExceptionUtil
{
    /// <summary>
    /// Exception text for reports.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message as the framework words it in the given culture.
        /// </summary>
        public static string GetTranslatedExceptionMessage(this Exception exception, string cultureName)
        {
            CultureInfo previous = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
                return exception.Message;
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }

        /// <summary>
        /// The stack trace of the exception and of each inner exception, outermost first.
        /// </summary>
        public static string GetStackTrace(this Exception exception)
        {
            string trace = exception.StackTrace ?? string.Empty;
            return exception.InnerException == null ? trace : trace + Environment.NewLine + "--- inner ---" + Environment.NewLine + exception.InnerException.GetStackTrace();
        }
    }
}
