using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;


namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// This enum stands for the final status of "Do Download and Install Installer".
    /// </summary>
    public enum DoDownloadAndInstallResultStatus
    {
        NotFinished = 0,
        UnknownException,
        BadRequest,
        Downloading,
        DownloadSuccess,
        InstallDone,
        CatalogFileNotDownloaded,
        CatalogFileNotTrusted,
        CatalogFileWrongContent,
        RequestedApplicationNotContainedInCatalog,
        DescriptionFileNotDownloaded,
        DescriptionFileNotTrusted,
        DescriptionFileWrongContent,
        HelperDLLNotDownloaded,
        HelperDLLNotTrusted,
        HelperDLLInvokedException,
        InstallerUrlInvalid,
        InstallerDownloadingByOtherApp,
        InstallerNotDownloaded,
        InstallerNotTrusted,
        InstallException,
        UnexpectedReturnCode,
        InstallPreventedByValidation,
        InstallerNotFound,
        InstalledBefore,
        InstallerRunning,
    }

    public enum ProgressStatus
    {
        // These are for intermediate results
        Undefined = 0,
        DownloadingCatalog,
        CatalogDownloaded,
        DownloadingApplicationDescription,
        ApplicationDescriptionDownloaded,
        DownloadingInstaller,
        InstallerDownloaded,
        RunningInstaller,
        InstallerExited,
        Cancelled
    }

    /// <summary>
    ///  This enum stands for info type of control state.
    /// </summary>
    public enum InfoType
    {
        IsAutoUpdateControlByGP,
    }

    public enum ActionType
    {
        GetStatus,
        GetLaunchPath,
        DownloadOnly,
        InstallOny,
        DownloadAndInstall,
        Canceled,
    }

    /// <summary>
    /// This enum stands for Cancel State.
    /// </summary>
    public enum CancelStates
    {
        /// <summary>
        /// Used in UI to clean error messages.
        /// </summary>
        None = 0,
        /// <summary>
        /// Used if no longer need to download and install.
        /// </summary>
        TaskNotExist,
        /// <summary>
        /// Used for downloading cancelling.
        /// </summary>
        DownloadingCancelled,
        /// <summary>
        /// Used for installing cancelling.
        /// </summary>
        InstallingCancelled,
    }
}
