namespace Rendavan.Util
{
    /// <summary>
    /// The step within an update phase that the key-process log names, in the order a session
    /// goes through them.
    /// </summary>
    public enum UpdateSubPhase
    {
        ScanInitiated,
        SearchingForPackages,
        DownloadingPackagesDescriptionFiles,
        ParsingPackagesDescriptionFiles,
        RemovingDuplicatePackages,
        ProcessingPackages,
        DownloadingPackagesExternalFiles,
        ScanCompleted,
        DownloadingInstaller,
        CallingInstaller,
        VerifyingInstallation,
        InstallPackages,
        Cancel,
        CancelInstall
    }
}
