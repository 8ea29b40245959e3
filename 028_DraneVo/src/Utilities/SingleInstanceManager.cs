using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using WidgetShared.Utilities;

namespace DraneVo.Utilities
{
    /// <summary>
    /// One widget host per session: a second start tells the first one to show itself
    /// (WM_SHOWFIRSTINSTANCE, broadcast to top-level windows), and a restart stops the running
    /// ones.
    /// </summary>
    public static class SingleInstanceManager
    {
        private const int HWND_BROADCAST = 0xFFFF;
        private const int WM_APP = 0x8000;

        public static readonly int WM_SHOWFIRSTINSTANCE = RegisterMessage("WM_SHOWFIRSTINSTANCE|BatteryWidgetHost");

        public static void ShowFirstInstance()
        {
            try
            {
                NativeMethod.PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWFIRSTINSTANCE, 0, 0);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ShowFirstInstance error: " + ex.Message);
            }
        }

        /// <summary>
        /// Kills the other widget hosts that run from this program's file, and waits for each.
        /// </summary>
        public static void StopExistInstances()
        {
            var currentId = Process.GetCurrentProcess().Id;
            var exePath = Path.GetFullPath(PathUtil.GetWidgetHostExePath());
            foreach (var process in Process.GetProcessesByName(PathUtil.GetHostName()))
            {
                using (process)
                {
                    try
                    {
                        if (process.Id != currentId && !process.HasExited
                            && string.Equals(Path.GetFullPath(process.MainModule.FileName), exePath, StringComparison.OrdinalIgnoreCase))
                        {
                            process.Kill();
                            process.WaitForExit(5000);
                            LogUtil.Logger.Info("Stopped widget host, pid: " + process.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error("Stop widget host " + process.Id + " error: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Where RegisterWindowMessage is missing (not Windows), a fixed application message.
        /// </summary>
        private static int RegisterMessage(string name)
        {
            try
            {
                return (int)RegisterWindowMessage(name);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return WM_APP + 1;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint RegisterWindowMessage(string message);
    }
}
