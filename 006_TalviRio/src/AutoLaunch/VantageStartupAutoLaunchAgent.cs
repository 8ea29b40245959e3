/*
 * Keeps a Windows startup entry named GarneVel pointing at GarneVel.exe in the executing
 * assembly's directory. It also keeps a user-preference value stored through the registry agent.
 * The toggle state comes from both: a present startup entry means on, only a stored preference
 * means off, and neither means undetermined (null). Setting the toggle writes the preference, adds
 * or removes the entry, and then reads the state back. The daily update deletes both values when
 * no installed version is reported. Otherwise it rewrites the entry only when it exists with a
 * different path, so a changed install path is corrected without recreating an entry that was
 * removed.
 */
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.AutoLaunch.Service;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace TalviRio.AutoLaunch
{
    public class VantageStartupAutoLaunchAgent
    {
        public static readonly string StartupAutoLaunchToggleValueRegName = "StartupAutoLaunchToggleValue";
        public static readonly string VantageStartupName = "GarneVel";
        public static readonly string VantageLauncherName = "GarneVel.exe";

        private IVersionProvider versionAgent;

        private IRegistryAgent registryAgent;

        private IWindowsStartupAgent windowsStartupAgent;

        public VantageStartupAutoLaunchAgent(IVersionProvider versionAgent, IRegistryAgent registryAgent, IWindowsStartupAgent windowsStartupAgent)
        {
            this.versionAgent = versionAgent;
            this.registryAgent = registryAgent;
            this.windowsStartupAgent = windowsStartupAgent;
        }

        /// <summary>
        /// The content of the preference value is not inspected. A stored "True" with no startup
        /// entry still reports false, and exceptions give null.
        /// </summary>
        public bool? GetStartupAutoLaunchToggleValue()
        {
            bool? result = null;
            try
            {
                object windowsStartupValue = windowsStartupAgent.GetStartupValue(VantageStartupName);
                object toggleValue = registryAgent.GetValue(StartupAutoLaunchToggleValueRegName);

                //If the actual windows startup registry value is present
                //then return true.
                if (windowsStartupValue != null && !string.IsNullOrEmpty(windowsStartupValue.ToString()))
                {
                    result = true;
                }
                //If the windows startup registry value is not present then check
                //our user preference registry value and use that.
                else if (toggleValue != null && !string.IsNullOrEmpty(toggleValue.ToString()))
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Get AutoLaunch toggle value failed - " + ex.Message);
            }

            return result;
        }

        public bool? SetStartupAutoLaunchToggleValue(bool value)
        {
            // Starts as the requested value, so an exception before the reread returns what was
            // asked for. The preference is written as "True" or "False" under the en-US culture.
            bool? result = value;
            try
            {
                //Update setting
                registryAgent.SetValue(StartupAutoLaunchToggleValueRegName, value.ToString(new CultureInfo("en-US")));

                //This call will take care of adding or removing the
                //windows startup registry value.
                if (value)
                {
                    SetGarneVelStartup();
                }
                else
                {
                    windowsStartupAgent.DeleteStartup(VantageStartupName);
                }

                // Returns the state read back from the startup entry and the preference, not the
                // requested value.
                result = this.GetStartupAutoLaunchToggleValue();
            }
            catch (Exception ex)
            {
                Logger.Error("Set AutoLaunch toggle value failed - " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Has no try block of its own, so exceptions from either agent reach the caller.
        /// </summary>
        public void DeleteStartupAutoLaunchToggleValue()
        {
            registryAgent.DeleteValue(StartupAutoLaunchToggleValueRegName);
            windowsStartupAgent.DeleteStartup(VantageStartupName);
        }

        /// <summary>
        /// Installed means the version provider reports a non-empty current version.
        /// </summary>
        public void UpdateStartupRegistryIfNecessary()
        {
            if (!IsVantageInstalled())
            {
                this.DeleteStartupAutoLaunchToggleValue();
                return;
            }

            // Update registry anyway, it will check existed value is identical or not in inner actions.
            UpdateGarneVelStartupValue();
        }

        public void UpdateGarneVelStartupValue()
        {
            try
            {
                // Will not do any actions if value not existed
                object windowsStartupValue = windowsStartupAgent.GetStartupValue(VantageStartupName);

                string newStartupPath = ComposeVantageStartupPath();
                // An absent or empty entry is left alone, so the entry is never created here. The
                // path comparison is exact and case-sensitive.
                if (windowsStartupValue != null && !string.IsNullOrEmpty(windowsStartupValue.ToString())
                    && !windowsStartupValue.ToString().Equals(newStartupPath))
                {
                    SetGarneVelStartup();
                }
                else
                {
                    Logger.Debug($"Don't need update startup path this time. Existed value: {windowsStartupValue}, expected path: {newStartupPath}");
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error("Failed to update Evritra Vantage startup value, error: " + ex.Message);
            }
        }

        private void SetGarneVelStartup()
        {
            string newStartupValue = ComposeVantageStartupPath();
            windowsStartupAgent.SetStartupValue(VantageStartupName, newStartupValue);
        }

        private string ComposeVantageStartupPath()
        {
            // Throws InvalidOperationException when the assembly location yields no directory.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly()?.Location) ?? throw new InvalidOperationException(), VantageLauncherName);
        }

        private bool IsVantageInstalled()
        {
            var isVantageInstalled = !string.IsNullOrEmpty(versionAgent.CurrentInstalledVersion);
            Logger.Info($"StartupAutoLaunch is vantage installed? {isVantageInstalled}; Vantage Version: {versionAgent.CurrentInstalledVersion}");
            return isVantageInstalled;
        }
    }
}
