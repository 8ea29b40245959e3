using System;
using System.Diagnostics;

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
            try
            {
                using (new Impersonate.ImpersonateHelper())
                {
                    return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true });
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"LaunchUserProcess {fileName} failed: {ex.Message}");
                return null;
            }
        }

        public void Dispose()
        {
        }
    }
}
