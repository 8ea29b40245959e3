namespace Rendavan.Engine
{
    /// <summary>
    /// Reboot request of the install session: set by an installer that needs a restart,
    /// cleared when the install session has taken it into account.
    /// </summary>
    public static class ExitWindows
    {
        public static bool BNeedReboot;

        private const uint EWX_SHUTDOWN = 0x00000001;
        private const uint EWX_REBOOT = 0x00000002;
        private const uint EWX_FORCEIFHUNG = 0x00000010;
        // SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_INSTALLATION | SHTDN_REASON_FLAG_PLANNED
        private const uint SHTDN_REASON_INSTALLATION = 0x00040000 | 0x00000002 | 0x80000000;

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        public static bool RestartSystem()
        {
            return ExitWindowsEx(EWX_REBOOT | EWX_FORCEIFHUNG, SHTDN_REASON_INSTALLATION);
        }

        public static bool ShutdownSystem()
        {
            return ExitWindowsEx(EWX_SHUTDOWN | EWX_FORCEIFHUNG, SHTDN_REASON_INSTALLATION);
        }
    }
}
