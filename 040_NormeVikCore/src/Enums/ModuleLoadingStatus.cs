/*
 * Outcome of loading a module: success, error or no devices.
 */
namespace NormeVik.Core.Enums
{
    public enum ModuleLoadingStatus
    {
        Success,
        Error,
        NoDevices
    }
}
