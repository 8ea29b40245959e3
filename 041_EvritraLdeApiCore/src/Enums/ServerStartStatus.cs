namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// Represents getting server status
    /// </summary>
    public enum ServerStartStatus
    {
        /// <summary>
        /// Enum value that wouldn't be assigned, if not, it's set by default as a flag 
        /// that means some errors happened during execution
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Server process has been started successfully
        /// </summary>
        Started = 1,
        /// <summary>
        /// Server process hasn't been started because Cancel button was pressed on On-MS dialog
        /// </summary>
        Cancelled = 2,
        /// <summary>
        /// Some other errors happened during server initialization
        /// </summary>
        Error = 3
    }
}
