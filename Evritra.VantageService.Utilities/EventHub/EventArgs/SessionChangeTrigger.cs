namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    /// <summary>
    /// What changed in a user's session; the callers name logon and unlock several ways.
    /// </summary>
    public enum SessionChangeTrigger
    {
        SessionLogon,
        OnLogon = SessionLogon,
        WTSSessionLogon = SessionLogon,
        SessionUnlock,
        UnLock = SessionUnlock,
        UnLocked = SessionUnlock,
        WTSSessionUnlock = SessionUnlock,
        UnlockFromLocal,
        SessionSwitch,
        AUTHENTICATION_SUCCESS,
        SCREEN_UNLOCK,
        AddinExit
    }
}
