/// <summary>
/// Progress handed to the plugin's download-and-install callback; CurrentActionType tells which
/// part is filled.
/// </summary>
public class DOWNLOAD_AND_INSTALL_PROGRESS_INFO
{
    public CURRENT_ACTION_TYPE CurrentActionType;
    public DOWNLOAD_PROGRESS_INFO DownloadProgress = new DOWNLOAD_PROGRESS_INFO();
    public INSTALL_PROGRESS_INFO InstallProgress = new INSTALL_PROGRESS_INFO();
}
