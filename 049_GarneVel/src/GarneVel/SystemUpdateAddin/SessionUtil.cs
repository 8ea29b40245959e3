using System;
using System.Runtime.InteropServices;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// State of the interactive desktop.
    /// </summary>
    public static class SessionUtil
    {
        private const uint DESKTOP_SWITCHDESKTOP = 0x0100;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr OpenInputDesktop(uint dwFlags, bool fInherit, uint dwDesiredAccess);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SwitchDesktop(IntPtr hDesktop);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseDesktop(IntPtr hDesktop);

        /// <summary>
        /// True when the input desktop cannot be switched to, as while the workstation is locked.
        /// </summary>
        public static bool IsDesktopLocked()
        {
            try
            {
                IntPtr desktop = OpenInputDesktop(0, false, DESKTOP_SWITCHDESKTOP);
                if (desktop == IntPtr.Zero)
                {
                    return true;
                }
                bool switched = SwitchDesktop(desktop);
                CloseDesktop(desktop);
                return !switched;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
