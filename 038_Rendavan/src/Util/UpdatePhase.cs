namespace Rendavan.Util
{
    /// <summary>
    /// The phase of an update session that the key-process log names.
    /// </summary>
    public enum UpdatePhase
    {
        CheckForUpdates,
        DownloadAndInstallUpdate,
        DetectInstallUpdate,
        Download,
        Install,
        Reboot
    }
}
