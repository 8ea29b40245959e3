namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A user session changed (logon, logoff, lock, unlock...).
    /// </summary>
    public class SessionChangeEventArgs
    {
    }
}
