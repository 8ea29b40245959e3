using System;
using System.Diagnostics;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.Modern.Utilities.Services.Wrappers.Process
{
    /// <summary>
    /// Starts a program, shortcut or document through the shell with the privileges of the current
    /// process, and gives back the id of the process started (null when none was started).
    /// </summary>
    public class CurrentPriviligeProcessLauncher
    {
        public static CurrentPriviligeProcessLauncher Instance { get; } = new CurrentPriviligeProcessLauncher();

        private CurrentPriviligeProcessLauncher()
        {
        }

        public int? LaunchUserProcess(string fileName, string arguments, string workDir, bool visible)
        {
            try
            {
                var startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
                {
                    UseShellExecute = true,
                    WorkingDirectory = workDir ?? string.Empty,
                    WindowStyle = visible ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden
                };
                using (var process = System.Diagnostics.Process.Start(startInfo))
                {
                    return process?.Id;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"LaunchUserProcess {fileName} failed: {ex.Message}");
                return null;
            }
        }
    }
}
