namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// The step of an app package's deployment that raised the event; the callers name some steps twice.
    /// </summary>
    public enum AppxDeploymentTrigger
    {
        Install,
        DeploymentFinished,
        Downlevel_Installed,
        Uninstalling,
        Uninstall,
        UnInstall = Uninstall,
        OnPackageUnInstalled = Uninstall,
        Uninstalled,
        UninstallCompleted = Uninstalled
    }
}
