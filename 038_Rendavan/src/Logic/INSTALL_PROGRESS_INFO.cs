/// <summary>
/// Install part of a download-and-install progress report.
/// </summary>
public class INSTALL_PROGRESS_INFO
{
    public INSTALL_STATUS_TYPE InstallStatus;
    public string PackageID;
    public int DownloadNumber;
    public int TotalNumber;
    public int Percentage;
}
