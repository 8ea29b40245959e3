/*
 * Decides whether to open the companion app for the daily auto launch and, if so, starts it
 * through its URI protocol. AutoLaunchVantage runs a chain of short-circuiting gates in a fixed
 * order: the post-OOBE window on newer Windows, internet, version, settings and AD policy. The
 * settings gate expands into enablement, a random chance draw, and country, language and theme
 * targeting. A successful launch stores the current installed version as the last run version.
 * From then on the version gate stays closed until the installed version rises, except on
 * configured special days. Most checks catch their own exceptions, log them and treat the failure
 * as a result, usually false.
 */
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.AutoLaunch.Service;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace TalviRio.AutoLaunch
{
    public class VantageAutoLaunchAgent : AutoLaunchAgentBase
    {
        private IVersionProvider versionAgent;

        private IInternetStatusProvider internetStatusProvider;

        private IAutoLaunchSettingsProvider settingsAgent;

        private IAdPolicyProvider adPolicyAgent;

        /// <summary>
        /// Identifier passed to the AD policy provider. Its value is used only as a lookup key.
        /// </summary>
        private readonly string AutoLaunchADKey = "6D0911B9-08E8-4A54-BEF5-CABD6761AEA8";

        /// <summary>
        /// Four-part minimum version compared in IsSupportedVersion.
        /// </summary>
        private string MinimumSupportedVersion = "4.25.1.0";

        /// <summary>
        /// Opened with shell execution, so whatever handler is registered for this URI scheme
        /// starts the app.
        /// </summary>
        private readonly string VantageProtocal = "evritra-companion:PARAM?launchMode=AutoLaunch";

        /// <summary>
        /// Wildcard family patterns used by IsSmbFamily. A match classifies the machine's theme as
        /// smb.
        /// </summary>
        private System.Collections.Generic.List<string> SmbFamilyPattern = new System.Collections.Generic.List<string>() { "thinkpad e*", "evritra V*", "evritraV*", "evritra_V*", "evritra-V*" };

        public VantageAutoLaunchAgent(IMachineInfoProvider machineInfoAgent, IVersionProvider versionAgent, IInternetStatusProvider internetStatusProvider, IAutoLaunchSettingsProvider settingsAgent, IOobeAgent oobeAgent, IAdPolicyProvider adPolicyAgent)
        {
            this.machineInfoAgent = machineInfoAgent;
            this.adPolicyAgent = adPolicyAgent;
            this.versionAgent = versionAgent;
            this.internetStatusProvider = internetStatusProvider;
            this.settingsAgent = settingsAgent;
            this.oobeAgent = oobeAgent;
        }

        /// <summary>
        /// Work is done synchronously, and a completed task wraps the result. Because &amp;&amp;
        /// short-circuits, later gates, including the random draw, only run when every earlier gate
        /// passed. Any exception that escapes a gate lands in the catch below and the result is
        /// false.
        /// </summary>
        public Task<bool> AutoLaunchVantage()
        {
            bool launched = false;

            try
            {
                if (!IsInWindowsNewAndWithinOOBEBeginTime() && IsInternetAvailable() && this.IsVersionUpdated() && this.IsAutoLaunchEnabledBySettings() && this.IsAutoLaunchEnabledByAd())
                {
                    launched = LaunchVantage();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AutoLaunchVantage failed with exception: " + ex.Message);
            }

            return Task.FromResult(launched);
        }

        /// <summary>
        /// True means the launch is blocked. That only happens when the OS is a newer Windows
        /// version and IsWithinOobeOneHour reports true.
        /// </summary>
        private bool IsInWindowsNewAndWithinOOBEBeginTime()
        {
            var isWin11Row = true;
            if (!IsWindowsNewVersion())
            {
                isWin11Row = false;
            }
            else
            {
                isWin11Row = IsWithinOobeOneHour();
            }

            if (isWin11Row)
            {
                Logger.Log(Logger.Level.Info, $@"AutoLaunch: Vantage won't launch for within one hour after OOBE in windows next.");
            }

            return isWin11Row;
        }

        /// <summary>
        /// The OS version must be strictly greater than the NewWindowsMinVersion setting. For
        /// example, "10.0.22000" against "10.0.19045" counts as newer. A missing or malformed
        /// setting throws inside the Version constructor, is logged, and gives false, so the OOBE
        /// gate does not block.
        /// </summary>
        private bool IsWindowsNewVersion()
        {
            bool isWindowNextOs = false;
            try
            {
                string osVersion = machineInfoAgent.OsVersion;
                string win11MiniVersion = settingsAgent.GetSetting(AutoLaunchSettingsEnum.NewWindowsMinVersion);
                if (!string.IsNullOrEmpty(osVersion) && new Version(osVersion) > new Version(win11MiniVersion))
                {
                    isWindowNextOs = true;
                    Logger.Log(Logger.Level.Info, $@"AutoLaunch: Os version is windows next, osVersion: {osVersion}");
                }
                else
                {
                    Logger.Log(Logger.Level.Info, $@"AutoLaunch: Os version is not windows next, osVersion: {osVersion}");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $@"AutoLaunch: Exception when check is windows new version, error message:{ex.Message}");
            }
            return isWindowNextOs;
        }

        /// <summary>
        /// A launch needs a supported installed version. On a special day that alone is enough.
        /// Otherwise a missing last run version means a first run and returns true. When a last run
        /// version exists, the current version must be strictly greater than it.
        /// </summary>
        private bool IsVersionUpdated()
        {
            var currentVersion = this.versionAgent.CurrentInstalledVersion;
            var lastrunVersion = this.versionAgent.LastRunVersion;
            Logger.Log(Logger.Level.Info, "AutoLaunch currentVersion: " + currentVersion + ", lastrunVersion:" + lastrunVersion);

            if (IsInSpecialDays() && !string.IsNullOrEmpty(currentVersion) && IsSupportedVersion(currentVersion))
            {
                return true;
            }

            if (string.IsNullOrEmpty(currentVersion) || !this.IsSupportedVersion(currentVersion))
            {
                Logger.Log(Logger.Level.Info, "Vantage won't launch for Current Version not exist or not support auto launch. Current version: " + currentVersion + ".");
                return false;
            }

            if (string.IsNullOrEmpty(lastrunVersion))
            {
                return true;
            }

            bool shouldLaunch = false;
            try
            {
                // There are some three part versions like 1.0.0
                if (lastrunVersion.Split('.').Length == 3)
                {
                    lastrunVersion += ".0";
                }

                Version current = new Version(currentVersion);
                Version lastrun = new Version(lastrunVersion);
                if (current > lastrun)
                {
                    shouldLaunch = true;
                }
                else
                {
                    Logger.Log(Logger.Level.Info, "Vantage won't launch for Version not updated. Current version: " + currentVersion + ", last run version: " + lastrunVersion);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "Vantage won't launch for Check IsVersionUpdated failed. Current version: " + currentVersion + ", LastRunVersion: " + lastrunVersion + ", Error message: " + ex.Message);
            }

            return shouldLaunch;
        }

        /// <summary>
        /// The setting is either "start,end" or a single date, both parsed with DateTime.Parse
        /// under the current culture. Only the first two comma-separated parts are read. A parse
        /// failure is logged and counts as not a special day.
        /// </summary>
        private bool IsInSpecialDays()
        {
            bool isSpecialDays = false;
            try
            {
                DateTime today = DateTime.Today;
                string SpecialDaysToShow = settingsAgent.GetSetting(AutoLaunchSettingsEnum.SpecialDaysToShow);
                if (!string.IsNullOrEmpty(SpecialDaysToShow) && SpecialDaysToShow.Contains(","))
                {
                    string startTimeStr = SpecialDaysToShow.Split(',')[0];
                    string endTimeStr = SpecialDaysToShow.Split(',')[1];
                    var startTime = DateTime.Parse(startTimeStr);
                    var endTime = DateTime.Parse(endTimeStr);

                    // DateTime.CompareTo returns a negative number, zero or a positive number. The
                    // product is at most zero only when today lies between the two dates
                    // inclusive, in either order. Between them, the signs differ and the product
                    // is negative. On a boundary, one factor is zero. Outside the range, both
                    // signs match and the product is positive.
                    isSpecialDays = (today.CompareTo(startTime.Date) * today.CompareTo(endTime.Date) <= 0);
                    Logger.Log(Logger.Level.Info, String.Format("Get Special days result {0}, start date: {1}, end date: {2}, current date: {3}", isSpecialDays, startTime.ToShortDateString(), endTime.ToShortDateString(), today.ToShortDateString()));
                }
                else if (!string.IsNullOrEmpty(SpecialDaysToShow))
                {
                    var specialDay = DateTime.Parse(SpecialDaysToShow);
                    isSpecialDays = today.Equals(specialDay.Date);
                    Logger.Log(Logger.Level.Info, String.Format("Get Special days result {0}, special date: {1}, current date: {2}", isSpecialDays, specialDay.ToShortDateString(), today.ToShortDateString()));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, @"IsInSpecialDays check failed, error message: " + ex.Message);
            }

            return isSpecialDays;
        }

        private bool IsSupportedVersion(string version)
        {
            bool isLauncherSupported = false;
            try
            {
                var vantageVersion = new Version(version);
                var minVersionToSupportAutoLaunch = new Version(MinimumSupportedVersion);
                isLauncherSupported = vantageVersion >= minVersionToSupportAutoLaunch;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "IsSupportedVersion false for exception: " + ex.Message);
            }

            return isLauncherSupported;
        }

        private bool IsAutoLaunchEnabledByAd()
        {
            var checkResult = this.adPolicyAgent.GetAdPolicyValue(AutoLaunchADKey);
            if (!checkResult)
            {
                Logger.Log(Logger.Level.Info, "Vantage won't launch for disabled by AD policy.");
            }

            return checkResult;
        }

        /// <summary>
        /// The setting must equal "true", ignoring case. Any other non-empty text disables the
        /// launch without logging.
        /// </summary>
        private bool IsAutoLaunchEnabledBySettings()
        {
            string autoLaunchSetting = settingsAgent.GetSetting(AutoLaunchSettingsEnum.AutoLaunchEnabled);
            if (string.IsNullOrEmpty(autoLaunchSetting))
            {
                Logger.Log(Logger.Level.Info, "Auto launch setting is null, default as false, Vantage won't launch.");
                return false;
            }

            return autoLaunchSetting.ToUpperInvariant().Equals("TRUE") && IsChancePercentageMet() && IsTargetedCountry() && IsTargetedLanguage() && IsTargetedTheme();
        }

        private bool IsTargetedCountry()
        {
            string country = machineInfoAgent.CountryCode;
            return IsTargeted(AutoLaunchSettingsEnum.TargetedCountries, AutoLaunchSettingsEnum.ExcludedCountries, country);
        }

        private bool IsTargetedLanguage()
        {
            string language = machineInfoAgent.Locale.ToUpperInvariant();
            return IsTargeted(AutoLaunchSettingsEnum.TargetedLanguages, AutoLaunchSettingsEnum.ExcludedLanguages, language);
        }

        private bool IsTargetedTheme()
        {
            string theme = GetTheme().ToUpperInvariant();
            return IsTargeted(AutoLaunchSettingsEnum.TargetedThemes, AutoLaunchSettingsEnum.ExcludedThemes, theme);
        }

        /// <summary>
        /// Matching is a case-insensitive substring test against the whole setting text, not a list
        /// lookup. For example, actual value "US" matches the setting "US,GB". An unset targeted
        /// setting targets everyone. When an excluded setting is present, its result replaces the
        /// targeted result entirely. An empty actual value is contained in any non-empty setting.
        /// </summary>
        private bool IsTargeted(AutoLaunchSettingsEnum targeted, AutoLaunchSettingsEnum excluded, string actualValue)
        {
            string targetedSetting = settingsAgent.GetSetting(targeted);
            string excludedSetting = settingsAgent.GetSetting(excluded);

            bool isTargeted = true;

            if (!string.IsNullOrEmpty(targetedSetting))
            {
                isTargeted = targetedSetting.ToUpperInvariant().Contains(actualValue.ToUpperInvariant());
            }

            // If both targeted and exclude is set, only set exclude
            if (!string.IsNullOrEmpty(excludedSetting))
            {
                isTargeted = !excludedSetting.ToUpperInvariant().Contains(actualValue.ToUpperInvariant());
            }

            if (!isTargeted)
            {
                Logger.Log(Logger.Level.Info, "Vantage won't launch for not targeted setting, targeted: " + targetedSetting + ", exclude:" + excludedSetting + ", current value:" + actualValue + ".");
            }

            return isTargeted;
        }

        private bool IsChancePercentageMet()
        {
            string chancePercentage = settingsAgent.GetSetting(AutoLaunchSettingsEnum.ChancePercentage);
            if (string.IsNullOrEmpty(chancePercentage))
            {
                return true;
            }

            // If parsing fails, percentage stays 0, and since the draw is at least 1 the gate
            // never passes. A value of 30 passes for draws 1 to 30, and any value of 100 or more
            // always passes.
            Int32.TryParse(chancePercentage, out int percentage);
            // Next(1, 101) returns 1 to 100, so 100 always passes; seeding from a
            // new Guid avoids equal seeds when Random instances are created close together.
            int randInt = new System.Random(Guid.NewGuid().GetHashCode()).Next(1, 101);
            bool chancePercentageMet = randInt <= percentage;
            if (!chancePercentageMet)
            {
                Logger.Log(Logger.Level.Info, String.Format("Vantage won't launch for Chance percentage not met, percentage:{0}, randInt:{1}.", percentage, randInt));
            }

            return chancePercentageMet;
        }

        private string GetTheme()
        {
            /* Theme define by priority: Gaming -> Device Profile -> Brand (Family) info -> Consumer */
            string theme = "consumer";
            var profile = machineInfoAgent.UserProfile;
            if (machineInfoAgent.IsGaming)
            {
                theme = "gaming";
            }
            else if (!string.IsNullOrEmpty(profile))
            {
                // The profile text is used as the theme as-is, and IsTargetedTheme upper-cases it
                // before matching.
                theme = profile;
            }
            else
            {
                theme = GetThemeByBrandInfo();
            }

            return theme;
        }

        /// <summary>
        /// The SMB family check runs before the brand check. A family such as "ThinkPad E14"
        /// matches "thinkpad e*" and becomes smb even when the brand is Think.
        /// </summary>
        private string GetThemeByBrandInfo()
        {
            string theme = "consumer";
            var brand = machineInfoAgent.Brand;
            var family = machineInfoAgent.Family;
            if (this.IsSmbFamily(family))
            {
                theme = "smb";
            }
            else if (brand == BrandType.Think)
            {
                /* Think and non e type product */
                theme = "commercial";
            }

            return theme;
        }

        /// <summary>
        /// These entries are wildcards: "*" means any text, and matching is case-insensitive and
        /// covers the whole family name.
        /// </summary>
        private bool IsSmbFamily(string family)
        {
            var isSmb = false;
            foreach (var item in this.SmbFamilyPattern)
            {
                // Each pattern is escaped, then its escaped "*" is turned into ".*" and the result
                // is anchored, so the whole family name must match. A null family makes IsMatch
                // throw, and that exception reaches the catch in AutoLaunchVantage.
                var regex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(item).Replace(@"\*", ".*") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (regex.IsMatch(family))
                {
                    isSmb = true;
                    break;
                }
            }

            return isSmb;
        }

        private bool IsInternetAvailable()
        {
            var isInternetAvailable = internetStatusProvider.IsInternetAvailable();
            if (!isInternetAvailable)
            {
                Logger.Log(Logger.Level.Info, "Vantage won't be auto launched for internet not available.");
            }

            return isInternetAvailable;
        }

        /// <summary>
        /// The last run version is saved only after Process.Start returns without throwing.
        /// isLaunched is set before that save, so a failure while saving still returns true.
        /// </summary>
        private bool LaunchVantage()
        {
            bool isLaunched = false;
            try
            {
                if (this.IsVantageInstalled())
                {
                    string argument = this.VantageProtocal;
                    Process.Start(new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = argument,
                    });
                    isLaunched = true;
                    this.versionAgent.SaveLastRunVersion(this.versionAgent.CurrentInstalledVersion);
                }
                else
                {
                    Logger.Log(Logger.Level.Info, "Should not trigger Launch as Vantage not installed.");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "LaunchVantage failed, error message: " + ex.Message);
            }

            return isLaunched;
        }
    }
}
