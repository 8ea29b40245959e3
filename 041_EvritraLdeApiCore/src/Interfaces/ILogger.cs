using Evritra.LdeApi.Core.Enums;

namespace Evritra.LdeApi.Core.Interfaces
{
    /// <summary>
    /// Represents logger interface
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Logs message with provided log level
        /// </summary>
        /// <param name="level"> Log level </param>
        /// <param name="message"> Message to log </param>
        void Log(LogLevel level, string message);
    }
}
