namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A watched registry value changed.
    /// </summary>
    public class RegistryChangeEventArgs
    {
    }
}
