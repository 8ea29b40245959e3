namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    /// <summary>
    /// Win32 error codes returned by the package APIs that InstallationChecker calls.
    /// </summary>
    internal enum Win32ErrorCodes
    {
        Success = 0,
        InsufficientBuffer = 122
    }
}
