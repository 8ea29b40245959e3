/// <summary>
/// Step of a search reported to the plugin.
/// </summary>
public enum CURRENT_STEP_TYPE
{
    SearchInformation,
    SearchAgentPackage,
    DownloadPackageInfo,
    ProcessPackageInfo
}
