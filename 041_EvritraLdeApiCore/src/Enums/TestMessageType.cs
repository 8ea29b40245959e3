namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// Represents LDE API test message types
    /// </summary>
    public enum TestMessageType
    {
        /// <summary>
        /// Information message type
        /// </summary>
        Information,
        /// <summary>
        /// Warning message type
        /// </summary>
        Warning,
        /// <summary>
        /// Error message type
        /// </summary>
        Error,
        /// <summary>
        /// Critical message type
        /// </summary>
        Critical,
        /// <summary>
        /// Unknown message type
        /// </summary>
        Unknown
    }
}
