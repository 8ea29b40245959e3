using Evritra.LdeApi.Core.Enums;
using System;
using System.Runtime.CompilerServices;

namespace Evritra.LdeApi.Core.Interfaces
{
    /// <summary>
    /// Represents LDE API logger service
    /// </summary>
    public interface ILoggerService
    {
        /// <summary>
        /// Logs message with provided log level
        /// </summary>
        /// <typeparam name="T"> Type of the class </typeparam>
        /// <param name="level"> Log level </param>
        /// <param name="message"> Messsage to log </param>
        /// <param name="caller"> Caller </param>
        void Log<T>(LogLevel level, string message, [CallerMemberName] string caller = "");
        /// <summary>
        /// Logs message with TRACE level
        /// </summary>
        /// <typeparam name="T"> Type of the class </typeparam> 
        /// <param name="message"> Message to log </param>
        /// <param name="caller"> Caller </param>
        /// <remarks> Use when needs to provide as much information as possible for troubleshooting purposes </remarks>
        void Trace<T>(string message, [CallerMemberName] string caller = "");
        /// <summary>
        /// Logs message with DEBUG level
        /// </summary>
        /// <typeparam name="T"> Type of the class </typeparam> 
        /// <param name="message"> Message to log </param>
        /// <param name="caller"> Caller </param>
        /// <remarks> Use when needs more information than <see cref="Info{T}(string, string)"/> for troubleshooting purposes </remarks>
        void Debug<T>(string message, [CallerMemberName] string caller = "");
        /// <summary>
        /// Logs message with INFO level
        /// </summary>
        /// <typeparam name="T"> Type of the class </typeparam> 
        /// <param name="message"> Message to log </param>
        /// <param name="caller"> Caller </param>
        void Info<T>(string message, [CallerMemberName] string caller = "");
        /// <summary>
        /// Logs message with WARN level
        /// </summary>
        /// <typeparam name="T"> Type of the class </typeparam> 
        /// <param name="message"> Message to log </param>
        /// <param name="caller"> Caller </param>
        void Warn<T>(string message, [CallerMemberName] string caller = "");
        /// <summary>
        /// Logs message with ERROR level
        /// </summary>
        /// <typeparam name="T"> Type of the class </typeparam> 
        /// <param name="message"> Message to log </param>
        /// <param name="caller"> Caller </param>
        void Error<T>(string message, [CallerMemberName] string caller = "");
        /// <summary>
        /// Logs message with ERROR level as well as with the exception
        /// </summary>
        /// <typeparam name="T"> Type of the class </typeparam> 
        /// <param name="message"> Message to log </param>
        /// <param name="ex"> Exception </param>
        /// <param name="caller"> Caller </param>
        void Error<T>(string message, Exception ex, [CallerMemberName] string caller = "");
        /// <summary>
        /// Logs message with FATAL level
        /// </summary>
        /// <typeparam name="T"> Type of the class </typeparam> 
        /// <param name="message"> Message to log </param>
        /// <param name="caller"> Caller </param>
        void Fatal<T>(string message, [CallerMemberName] string caller = "");
    }
}
