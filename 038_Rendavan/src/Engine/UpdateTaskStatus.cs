namespace Rendavan.Engine
{
    /// <summary>
    /// Status of one update in the session task list (UpdateTaskList.xml keeps its name as text).
    /// The capitalised names are the ones the add-in reads back from its own status lists.
    /// </summary>
    public enum UpdateTaskStatus
    {
        pendingdownload,
        downloading,
        downloaded,
        downloadfailed,
        pendinginstall,
        installing,
        installed,
        installfailed,
        pendingdetectinstall,
        canceled,
        manuallyCancelled,
        IgnoredDueToACNotPlugged,
        Success,
        DownloadAndInstallSuccess,
        DownloadOnlySuccess,
        DownloadFailed,
        InstallFailed,
        InstallQueued,
        InstallTaskRebootRequired,
        PendingFinalBoot,
        Canceled,
        CanceledNoACAdapter
    }
}
