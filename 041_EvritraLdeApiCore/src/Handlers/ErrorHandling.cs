/*
 * Runs a caller's delegate and, on any exception, logs it through a stored logger and returns a
 * fallback value instead of rethrowing. GetInstance returns the single shared instance, and
 * SetLogger stores the logger on it. The Try methods send every caught exception to Handle, so
 * SetLogger has to run before any wrapped call can fail.
 */
using Evritra.LdeApi.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace Evritra.LdeApi.Core.Handlers
{
    public sealed class ErrorHandling
    {
        /// <summary>
        /// Lazy defers construction until the first GetInstance call, then hands the same instance
        /// to every caller.
        /// </summary>
        private static readonly Lazy<ErrorHandling> _instance = new Lazy<ErrorHandling>(() => new ErrorHandling());
        private ILoggerService _logger;

        private ErrorHandling() { }

        public static ErrorHandling GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// Awaiting inside the try catches both an exception thrown by func itself and a faulted
        /// returned task. The class constraint lets null serve as the failure result.
        /// </summary>
        public async Task<T> TryExecuteAsync<T>(Func<Task<T>> func)
            where T : class
        {
            try
            {
                return await func();
            }
            catch (Exception ex)
            {
                Handle(ex);
                return null;
            }
        }

        /// <summary>
        /// Works like the overload above, but returns the caller's ErrorResult instead of null, so
        /// callers can get a non-null fallback.
        /// </summary>
        public async Task<T> TryExecuteAsync<T>(Func<Task<T>> func, T ErrorResult)
            where T : class
        {
            try
            {
                return await func();
            }
            catch (Exception ex)
            {
                Handle(ex);
                return ErrorResult;
            }
        }

        public T TryExecute<T>(Func<T> func)
            where T : class
        {
            try
            {
                return func();
            }
            catch (Exception ex)
            {
                Handle(ex);
                return null;
            }
        }

        public void SetLogger(ILoggerService logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Reads _logger without a null check, so it depends on SetLogger having stored a logger
        /// first. Every exception is logged with the message "Exception" and ErrorHandling as the
        /// type argument.
        /// </summary>
        public void Handle(Exception ex)
        {
            _logger.Error<ErrorHandling>("Exception", ex);
        }
    }
}
