namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// Represents getting loading status of modules
    /// </summary>
    public enum ModuleLoadingStatus
    {
        /// <summary>
        /// Module was loaded successfully
        /// </summary>
        Success,
        /// <summary>
        /// Haven't been load module and unknown reason thrown
        /// </summary>
        Error,
        /// <summary>
        /// No devices were found for the module
        /// </summary>
        NoDevices,
        /// <summary>
        /// The callers' name for Success
        /// </summary>
        Loaded = Success,
    }
}
