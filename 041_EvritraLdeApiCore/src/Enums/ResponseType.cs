namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// Represents pipe response types
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// Success enum value
        /// </summary>
        Success,
        /// <summary>
        /// Error enum value
        /// </summary>
        Error
    }
}
