namespace Rendavan.Engine
{
    /// <summary>
    /// Reboot request of the install session: set by an installer that needs a restart,
    /// cleared when the install session has taken it into account.
    /// </summary>
    public static class ExitWindows
    {
        public static bool BNeedReboot;
    }
}
