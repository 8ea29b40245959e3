using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;

namespace TalviRio.Utilities
{
    /// <summary>
    /// Brings a process's main window to the front (restoring it when minimized); false when the
    /// process has no window yet or the window calls can't run.
    /// </summary>
    public static class User32
    {
        private const int SwRestore = 9;

        public static bool TryBringToTop(Process process)
        {
            try
            {
                process.WaitForInputIdle(3000);
                IntPtr window = process.MainWindowHandle;
                if (window == IntPtr.Zero)
                {
                    return false;
                }

                if (IsIconic(window))
                {
                    ShowWindow(window, SwRestore);
                }

                return SetForegroundWindow(window);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warn, $"TryBringToTop failed: {ex.Message}");
                return false;
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
    }
}
