/// <summary>
/// Action of a download-and-install progress report. The ActionType_ names are the same values
/// under the names the add-in switches on.
/// </summary>
public enum CURRENT_ACTION_TYPE
{
    Download,
    Install,
    ActionType_Download = Download,
    ActionType_Install = Install
}
