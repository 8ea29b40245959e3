namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// An app package was installed or removed.
    /// </summary>
    public class AppxDeploymentEventArgs
    {
    }
}
