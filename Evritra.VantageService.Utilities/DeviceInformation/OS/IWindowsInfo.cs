namespace Evritra.VantageService.Utilities.DeviceInformation.OS
{
    /// <summary>
    /// What the operating system tells of itself and of the user's region.
    /// </summary>
    public interface IWindowsInfo
    {
        string CurrentLocale { get; }

        string CurrentGeo { get; }

        string OsName { get; }

        string OsFullVersion { get; }

        bool IsSMode { get; }

        string OsSku { get; }

        string OsBitness { get; }

        System.DateTime FirstRunDate { get; }
    }
}
