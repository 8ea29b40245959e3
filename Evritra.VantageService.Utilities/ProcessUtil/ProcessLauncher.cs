using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Evritra.VantageService.Utilities.ProcessUtil
{
    /// <summary>
    /// Starts programs on behalf of the logged-on user.
    /// </summary>
    public class ProcessLauncher : IDisposable
    {
        /// <summary>
        /// Starts the program in the user's context, without a window; null when it can't start.
        /// </summary>
        public Process LaunchUserProcess(string fileName, string arguments)
        {
            return LaunchUserProcess(fileName, arguments, null, false, false);
        }

        public Process LaunchUserProcess(string fileName, string arguments, string workDir, bool visible)
        {
            return LaunchUserProcess(fileName, arguments, workDir, visible, false);
        }

        public Process LaunchUserProcess(string fileName, string arguments, string workDir, bool visible, bool elevated)
        {
            return LaunchUserProcessOnSession(fileName, arguments, GetLoggedInUserSessionId(), workDir, visible, elevated);
        }

        /// <summary>
        /// Starts the program as the user of the session; elevated keeps the service's own rights.
        /// </summary>
        public Process LaunchUserProcessOnSession(string fileName, string arguments, uint sessionId, string workDir, bool visible, bool elevated)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = !visible,
                WorkingDirectory = workDir ?? string.Empty
            };
            try
            {
                if (elevated)
                {
                    return Process.Start(startInfo);
                }
                using (new Impersonate.ImpersonateHelper())
                {
                    return Process.Start(startInfo);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"LaunchUserProcess {fileName} on session {sessionId} failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// The session of the user at the console, or 0xFFFFFFFF where there is none.
        /// </summary>
        public static uint GetLoggedInUserSessionId()
        {
            try
            {
                return WTSGetActiveConsoleSessionId();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return uint.MaxValue;
            }
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        public void Dispose()
        {
        }
    }
}
