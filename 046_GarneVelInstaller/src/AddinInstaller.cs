/*
 * Installs the add-in by stopping any running widget processes, recording the host path in the
 * registry, then starting the widget again. Install passes whether a widget was found running to
 * the launch step, which restarts it unconditionally in that case and otherwise only when a
 * startup setting enables it. Uninstall only removes the registry entry.
 */
namespace GarneVel.Installer
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using GarneVel.Addin;
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.Addin;

    using WidgetShared;
    using WidgetShared.Utilities;

    [Export(typeof(IAddinInstallation))]
    public class AddinInstaller : IAddinInstallation
    {
        public void Install(string previousVersion)
        {
            // The kill runs before the registry write and relaunch, and its result tells the
            // launch step whether a widget was running.
            bool restart = this.TryToKillWidget();

            RegForAmoHelper.RecordHostPathInReg();
            this.TryToLaunchWidget(restart);
        }

        public void Uninstall()
        {
            RegForAmoHelper.DeleteHostPathInReg();
        }

        private bool TryToKillWidget()
        {
            var processKilled = false;

            try
            {
                string widgetExeFileName = PathUtil.GetHostName();
                var processes = Process.GetProcessesByName(widgetExeFileName);
                LogUtil.Logger.Info($"Found process [{widgetExeFileName}], count: {processes.Length}");

                foreach (var process in processes)
                {
                    try
                    {
                        // MainModule can throw for an inaccessible process, so the path is read
                        // through a helper that falls back to the process name.
                        LogUtil.Logger.Info("A running widget found. Path: " + GetModulePath(process));

                        // The flag is set before Kill, so a process that fails to die still counts
                        // as running and the widget is relaunched.
                        if (!process.HasExited)
                        {
                            processKilled = true;
                            LogUtil.Logger.Info("Widget will be killed. Path: " + GetModulePath(process));
                            process.Kill();
                            process.WaitForExit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching per process lets the loop go on to the remaining matches.
                        LogUtil.Logger.Error($"Failed to kill process {process.Id}. Exception: {ex.Message}");
                    }
                    finally
                    {
                        // Runs on every path, so each process handle is released even after a
                        // failed kill.
                        process.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures in host-name lookup or enumeration; whatever processKilled held
                // by then is returned.
                LogUtil.Logger.Error("Failed to kill all widgets. Exception: " + ex.Message);
            }

            return processKilled;
        }

        private static string GetModulePath(Process process)
        {
            try
            {
                // A null MainModule yields null rather than the fallback name, so the log line
                // then ends with an empty path.
                return process.MainModule?.FileName;
            }
            catch (Exception)
            {
                return process.ProcessName;
            }
        }

        private void TryToLaunchWidget(bool bOldWidgetRunning)
        {
            if (bOldWidgetRunning)
            {
                LogUtil.Logger.Info("Start widget. Old Widget had been Running");
                ProcessUtil.LaunchWidget("--StartInInstaller", "");
            }
            else
            {
                // get status from registry. If it's null or anything else are the same as backup data, use backupdata
                string startUpState = AddinSetting.CurrentUser.Read(AddinConstant.StartUpKey);
                LogUtil.Logger.Info("Try to start widget. " + AddinConstant.StartUpKey + " value is " + startUpState);
                // The match is case-sensitive, so "enable" fails the first test.
                // LocalSettingsManager is only consulted when the registry value is not exactly
                // "Enable".
                if ((!string.IsNullOrEmpty(startUpState) && startUpState.Equals("Enable"))
                    || (new LocalSettingsManager().IsWidgetEnabled()))
                {
                    LogUtil.Logger.Info("Start widget. flag is true, need start");
                    ProcessUtil.LaunchWidget("--StartInInstaller", "");
                }
            }
        }
}
}
