namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// What changed in a user's session.
    /// </summary>
    public enum SessionChangeTrigger
    {
        SessionLogon,
        SessionUnlock,
        UnlockFromLocal,
        SessionSwitch,
        AUTHENTICATION_SUCCESS,
        SCREEN_UNLOCK,
        AddinExit
    }
}
