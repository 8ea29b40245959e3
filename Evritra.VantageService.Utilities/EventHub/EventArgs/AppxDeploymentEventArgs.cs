namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// An app package was installed or removed: what happened and the package family name.
    /// </summary>
    public class AppxDeploymentEventArgs
    {
        public AppxDeploymentTrigger Trigger { get; set; }

        public string AppxPfn { get; set; }
    }
}
