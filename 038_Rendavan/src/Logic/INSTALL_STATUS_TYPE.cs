/// <summary>
/// Install state reported to the plugin.
/// </summary>
public enum INSTALL_STATUS_TYPE
{
    Installing,
    InstallComplete
}
