/*
 * Works out how many whole days have passed since the companion app was last launched, using both
 * an app-state file and a date stored in the registry. It also sets a registry flag once the
 * app-state file has been read. A missing registry date is written as the current time, except
 * when the app-state file exists but has no last-run date.
 */
using System;
using System.Globalization;
using System.IO;
using Evritra.Modern.Utilities.Services;
using Evritra.VantageService.Utilities.LogUtil;
using UsageReminder.Model;

namespace UsageReminder.Services
{
    public class AppStateFileAgent
    {
        private readonly InformationStack _infoStack;

        public AppStateFileAgent(InformationStack infoStack)
        {
            _infoStack = infoStack;
        }

        public int GetDaysSinceLastAppLaunch()
        {
            var days = 0;
            AppState lastAppLaunchTime = null;
            try
            {
                var registryAgent = new RegistryAgent();
                var registryRunDateTime = registryAgent.GetRegistryValue(Constants.RegistryLastAppLaunchDate);
                if (File.Exists(Constants.AppState))
                {
                    lastAppLaunchTime = Serializer.Deserialize<AppState>(File.ReadAllText(Constants.AppState));
                }

                if (lastAppLaunchTime != null)
                {
                    if (lastAppLaunchTime.DateOfLastRun != null)
                    {
                        var systemRunDateTime = GetDays(lastAppLaunchTime.DateOfLastRun);
                        // With both sources present, the smaller day count wins, which is the more
                        // recent launch: a file date 10 days old and a registry date 3 days old
                        // give 3.
                        if (string.IsNullOrEmpty(registryRunDateTime))
                        {
                            // The stored date uses Constants.DateTimeFormat, the same format
                            // GetDays parses.
                            registryAgent.SetRegistryValues(Constants.RegistryLastAppLaunchDate,
                            DateTime.Now.ToString(Constants.DateTimeFormat));
                            days = systemRunDateTime;
                        }
                        else
                        {
                            var registryDayCount = GetDays(registryRunDateTime);
                            if (systemRunDateTime > registryDayCount)
                            {
                                days = registryDayCount;
                            }
                            else
                            {
                                days = systemRunDateTime;
                            }
                        }
                    }
                    // The first-launch flag is written only when the app-state file was read.
                    if (string.IsNullOrEmpty(registryAgent.GetRegistryValue(Constants.IsFirstTimeLaunched)))
                        registryAgent.SetRegistryValues(Constants.IsFirstTimeLaunched, "true");
                }
                else //AppState null handling
                {
                    if (!string.IsNullOrEmpty(registryRunDateTime))
                    {
                        days = GetDays(registryRunDateTime);
                    }
                    else
                    {
                        // With neither source present, the current time is stored and 0 is
                        // returned.
                        registryAgent.SetRegistryValues(Constants.RegistryLastAppLaunchDate,
                            DateTime.Now.ToString(Constants.DateTimeFormat));
                    }
                }

              

                LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"Recommended Notifications : The last lauch date of companion app is calculated successfully");
                _infoStack.Append($"The last lauch date of companion app is calculated successfully");
            }
            catch (Exception ex)
            {
                // On failure, the days computed so far are returned, which is 0 unless a value was
                // already set.
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, ex.Message);
            }

            return days;
        }

        private static int GetDays(string dateOfLastRun)
        {
            // A date that fails to parse leaves DateTime.MinValue, which gives a very large day
            // count. Floor keeps whole days only: a launch 36 hours ago gives 1.
            DateTime.TryParseExact(dateOfLastRun, Constants.DateTimeFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var dateLauched);
            return Convert.ToInt32(Math.Floor((DateTime.Now - dateLauched).TotalDays));
        }
        /// <summary>
        /// Checks whether the app has been launched before
        /// </summary>
        /// <returns></returns>
        public bool WhetherFirstTimeLaunched()
        {
            RegistryAgent registryAgent = new RegistryAgent();
            var data = registryAgent.GetRegistryValue(Constants.IsFirstTimeLaunched);
            // True once GetDaysSinceLastAppLaunch has written the flag value.
            return (!string.IsNullOrEmpty(data))?true:false;
        }
    }
}
