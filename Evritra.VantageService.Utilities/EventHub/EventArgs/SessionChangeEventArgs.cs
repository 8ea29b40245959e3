namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// A user's session changed (logon, unlock...).
    /// </summary>
    public class SessionChangeEventArgs
    {
        public SessionChangeTrigger Trigger { get; set; }
    }
}
