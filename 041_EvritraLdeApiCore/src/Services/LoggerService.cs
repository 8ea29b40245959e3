/*
 * LoggerService prefixes each message with the generic type's name and the calling member, then
 * hands it to an ILogger. Every level method reaches that ILogger through Log<T>. The caller
 * argument is passed along explicitly at each step, so the name recorded is that of the code that
 * called the public method.
 */
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace Evritra.LdeApi.Core.Services
{
	public class LoggerService : ILoggerService
	{
		internal ILogger _logger;

		public LoggerService(ILogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// For Log&lt;Device&gt; called from AddTests with "done", the output is
		/// "[Device::AddTests] - done". When no logger was given, the message is silently dropped.
		/// </summary>
		public void Log<T>(LogLevel level, string message, [CallerMemberName] string caller = "")
		{
			var typeName = typeof(T).Name;

			_logger?.Log(level, $"[{typeName}::{caller}] - {message}");
		}

		/// <summary>
		/// caller is passed on explicitly; otherwise CallerMemberName would fill it with this
		/// wrapper's own name.
		/// </summary>
		public void Trace<T>(string message, [CallerMemberName] string caller = "") => Log<T>(LogLevel.Trace, message, caller);

		public void Debug<T>(string message, [CallerMemberName] string caller = "") => Log<T>(LogLevel.Debug, message, caller);

		public void Info<T>(string message, [CallerMemberName] string caller = "") => Log<T>(LogLevel.Info, message, caller);

		public void Warn<T>(string message, [CallerMemberName] string caller = "") => Log<T>(LogLevel.Warn, message, caller);

		public void Error<T>(string message, [CallerMemberName] string caller = "") => Log<T>(LogLevel.Error, message, caller);

		/// <summary>
		/// Only ex.Message is appended after a colon, so the stack trace and inner exceptions are
		/// not logged.
		/// </summary>
		public void Error<T>(string message, Exception ex, [CallerMemberName] string caller = "") => Error<T>($"{message}: {ex.Message}", caller);

		public void Fatal<T>(string message, [CallerMemberName] string caller = "") => Log<T>(LogLevel.Fatal, message, caller);
	}
}
