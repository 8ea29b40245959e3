/*
 * Decides whether the monthly sweepstakes reminder may run on this machine, and which of its two
 * reminders (start of month or end of month) to produce. ShouldRun chains a series of gates, each
 * checked only while the earlier ones passed: the companion app's LocalState folder, group policy,
 * US English machine information, the authentication plugin version, a signed-in ID account,
 * minimum app versions and no enrollment this month. GetNotifications then applies its own timing
 * rules and returns notification IDs. Both methods read and write dates through the sweepstakes
 * registry agent. Every reason for skipping goes to the debug log and is also appended to the
 * InformationStack passed to the constructor.
 */
using Evritra.Modern.CoreTypes.Contracts.SystemInformation;
using MachineInformation = Evritra.Modern.CoreTypes.Contracts.SystemInformation.MachineInformation;
using Evritra.Modern.CoreTypes.Models.AppTagList;
using Evritra.Modern.Utilities.Services.Wrappers.Settings;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using UsageReminder.Model;
using UsageReminder.Services.Providers;
using UsageReminder.Utilities;

namespace UsageReminder.Services
{
    public class EvritraSweepstakesAgent
    {
        /// <summary>
        /// Receives a copy of each skip reason that is written to the debug log.
        /// </summary>
        private readonly InformationStack _infoStack;

        public EvritraSweepstakesAgent(InformationStack infoStack)
        {
            _infoStack = infoStack;
            // The first-run date is written only once. When the key is empty or missing it is
            // stamped with the current time, and later constructions leave it alone.
            // GetNotifications falls back to this date when AppState.xml has no enrollment date.
            if (string.IsNullOrEmpty(new EvritraSweepstakesRegistryAgent().GetRegistryValue(Constants.EvritraComanionAppPlugInFirstRunDate)))
            {
                UpdateRegistry(Constants.EvritraComanionAppPlugInFirstRunDate);
            }
        }

        /// <summary>
        /// Updating notification date to Windows Registry. 
        /// </summary>
        /// <param name="sweepstakesNotificationDate"></param>
        internal void UpdateRegistry(string sweepstakesNotificationDate)
        {
            EvritraSweepstakesRegistryAgent registry = new EvritraSweepstakesRegistryAgent();
            // Stores the current local time as text in Constants.DateTimeFormat under the given
            // key. GetNotifications parses it back with DateTime.Parse and Convert.ToDateTime, so
            // the format has to be one those accept under the current culture.
            registry.SetRegistryValues(sweepstakesNotificationDate, DateTime.Now.ToString(Constants.DateTimeFormat));
        }

        internal MachineInformation GetMachineInformation()
        {
            // Stays null when the file is absent, and ShouldRun treats a null result as passing
            // the country check.
            MachineInformation machineInformation = null;
            if (File.Exists(Constants.MachineInformation))
            {
                machineInformation = Evritra.Modern.Utilities.Services.Serializer.Deserialize<MachineInformation>(File.ReadAllText(Constants.MachineInformation));
            }
            return machineInformation;
        }

        /// <summary>
        /// Call this function when want to get notifications to show.
        /// </summary>
        /// <returns>List of notifications if any found otherwise returns empty array.</returns>
        internal List<Notification> GetNotifications()
        {
            // Returned as an empty list, never null, when no reminder qualifies.
            List<Notification> notificationsToReturn = new List<Notification>();
            DateTime today = DateTime.Now;
            string startMonthNotifiedDate, endOfMonthNotifiedDate;
            EvritraSweepstakesRegistryAgent registry = new EvritraSweepstakesRegistryAgent();
            EvritraIDRegistryAgent evritraIDRegistry = new EvritraIDRegistryAgent();
            startMonthNotifiedDate = registry.GetRegistryValue(Constants.EvritraSweepstakesStartofMonthNotifiedDate);
            endOfMonthNotifiedDate = registry.GetRegistryValue(Constants.EvritraSweepstakesEndofMonthNotifiedDate);


            // shouldDisplay starts true. The enrollment-age gate can clear it, then the 24-hour
            // gap after the ID credentials notification can clear it. Only if both leave it true
            // are the two date-window checks run.
            bool shouldDisplay = true;
            //check if the companion app is installed and the land page has been taken. 
            if (Directory.Exists(Constants.AppLocalState) && File.Exists(Constants.AppState))
            {
                // XElement.Parse throws on malformed XML, and nothing in this method catches it.
                XElement dateOfLastSweepstakesEnrollElement = XElement.Parse(File.ReadAllText(Constants.AppState)).Element("DateOfLastSweepstakesEnroll");
                if (dateOfLastSweepstakesEnrollElement != null && !string.IsNullOrEmpty(dateOfLastSweepstakesEnrollElement.Value))
                {
                    DateTime dateOfLastSweepstakesEnroll = DateTime.Parse(dateOfLastSweepstakesEnrollElement.Value);
                    // Example: an enrollment on the 10th of a month stops reminders once the 10th
                    // three months later has passed. AddMonths clamps to month end, so the 31st
                    // plus three months lands on the last day of a shorter month.
                    DateTime dateOfLastSweepstakesEnrollPlus3Months = dateOfLastSweepstakesEnroll.AddMonths(3);
                    if (DateTime.Now > dateOfLastSweepstakesEnrollPlus3Months)
                    {
                        shouldDisplay = false;
                        Logger.Log(Logger.Level.Debug, @"The user has not signed entered the sweepstakes for the previous 3 months considering Date Of LastSweepstakes Enroll");
                        _infoStack.Append(@"The user has not signed entered the sweepstakes for the previous 3 months considering Date Of LastSweepstakes Enroll");
                    }
                }
                else
                {
                    // If a user has not opted in in the past within 3 months, then there will not be an entry "DateOfLastSweepstakesEnroll" in AppState.xml.
                    string plugInFirstRunDate = registry.GetRegistryValue(Constants.EvritraComanionAppPlugInFirstRunDate);
                    // Without an enrollment date, the same three-month limit counts from the
                    // first-run date stamped by the constructor. If that value is empty, nothing
                    // is suppressed here.
                    if (!string.IsNullOrEmpty(plugInFirstRunDate))
                    {
                        DateTime plugInFirstRunDateTime = DateTime.Parse(plugInFirstRunDate);
                        DateTime dateOfLastSweepstakesEnrollPlus3Months = plugInFirstRunDateTime.AddMonths(3);
                        if (DateTime.Now > dateOfLastSweepstakesEnrollPlus3Months)
                        {
                            shouldDisplay = false;
                            Logger.Log(Logger.Level.Debug, @"The user has not signed entered the sweepstakes for the previous 3 months considering plugin first run date");
                            _infoStack.Append(@"The user has not signed entered the sweepstakes for the previous 3 months considering plugin first run date");
                        }
                    }

                }


            }

            if (shouldDisplay)
            {
                string evritraIDNotifiedDate = evritraIDRegistry.GetRegistryValue(Constants.EvritraIDNotifiedDate);
                if (!string.IsNullOrEmpty(evritraIDNotifiedDate))
                {
                    // Holds reminders back for 24 hours after the ID credentials notification. A
                    // stamp 23 hours old gives TotalHours 23 and hides them, while one 25 hours
                    // old lets them show. An empty stamp lets display go ahead.
                    TimeSpan span = DateTime.Now - Convert.ToDateTime(evritraIDNotifiedDate);
                    if (span.TotalHours <= 24)
                    {
                        shouldDisplay = false;
                        Logger.Log(Logger.Level.Debug, @"Evritra Id Credentials Notification has already popped within 24 hours");
                        _infoStack.Append(@"Evritra Id Credentials Notification has already popped within 24 hours");
                    }
                    else
                    {
                        shouldDisplay = true;
                    }
                }
                else
                {
                    shouldDisplay = true;
                }
            }
            if (shouldDisplay)
            {
                //Start of the Month Notification

                bool showStartMonthNotification = true;
                startMonthNotifiedDate = registry.GetRegistryValue(Constants.EvritraSweepstakesStartofMonthNotifiedDate);

                if (!string.IsNullOrEmpty(startMonthNotifiedDate))
                {
                    // The start-of-month reminder is held back when its last stamp falls in the
                    // current month and year and is under 30 days old, which limits it to about
                    // once per calendar month. A stamp from last month never blocks.
                    if (Convert.ToDateTime(startMonthNotifiedDate).Month.Equals(DateTime.Now.Month) && Convert.ToDateTime(startMonthNotifiedDate).Year.Equals(DateTime.Now.Year))
                    {
                        if ((DateTime.Now - Convert.ToDateTime(startMonthNotifiedDate)).TotalDays < 30)
                        {
                            showStartMonthNotification = false;
                            Logger.Log(Logger.Level.Debug, @"Evritra Sweeps takes start  of the month Notification: Notification has already popped within the last 30 days on " + startMonthNotifiedDate);
                            _infoStack.Append(@"Evritra Sweeps takes start  of the month Notification: Notification has already popped within the last 30 days on " + startMonthNotifiedDate);
                        }
                    }
                }

                if (showStartMonthNotification)
                {
                    DateTime startMonth = new DateTime(today.Year, today.Month, 1);
                    // startMonth.Day is always 1, so this matches days 1 through 5: the reminder
                    // can fire on day 3 but not on day 6.
                    if (today.Day.Equals(startMonth.Day) || today.Day.Equals(startMonth.Day + 1) || today.Day.Equals(startMonth.Day + 2) || today.Day.Equals(startMonth.Day + 3) || today.Day.Equals(startMonth.Day + 4))
                    {
                        // With the setting off, nothing is added and no stamp is written, so a
                        // later call inside the window tries again.
                        if (IsSettingEnabled(Constants.EvritraSweepstakesNotificationSetting))
                        {
                            notificationsToReturn.Add(new Notification() { Id = Constants.EvritraSweepstakesStartOfMonthMessageId });
                            // The stamp is written as soon as the notification enters the list, so
                            // the once-a-month rule counts from this call, not from when a toast
                            // is shown.
                            UpdateRegistry(Constants.EvritraSweepstakesStartofMonthNotifiedDate);
                        }
                    }
                }


                //End of the Month Notification


                bool showEndMonthNotification = true;
                endOfMonthNotifiedDate = registry.GetRegistryValue(Constants.EvritraSweepstakesEndofMonthNotifiedDate);

                if (!string.IsNullOrEmpty(endOfMonthNotifiedDate))
                {
                    // Same rule as the start-of-month check: a stamp from this month and year that
                    // is under 30 days old blocks.
                    if (Convert.ToDateTime(endOfMonthNotifiedDate).Month.Equals(DateTime.Now.Month) && Convert.ToDateTime(endOfMonthNotifiedDate).Year.Equals(DateTime.Now.Year))
                    {
                        if ((DateTime.Now - Convert.ToDateTime(endOfMonthNotifiedDate)).TotalDays < 30)
                        {
                            showEndMonthNotification = false;
                            Logger.Log(Logger.Level.Debug, @"Evritra Sweeps takes end of the month Notification: Notification has already popped within the last 30 days on " + endOfMonthNotifiedDate);
                            _infoStack.Append(@"Evritra Sweeps takes end of the month Notification: Notification has already popped within the last 30 days on" + endOfMonthNotifiedDate);

                        }
                    }
                }

                if (showEndMonthNotification)
                {
                    int lastDayOfMonth = DateTime.DaysInMonth(today.Year, today.Month);
                    // Matches the last five days of the month: days 26 to 30 in a 30-day month,
                    // days 24 to 28 in a 28-day month. DaysInMonth accounts for leap years.
                    if (today.Day.Equals(lastDayOfMonth) || today.Day.Equals(lastDayOfMonth - 1) || today.Day.Equals(lastDayOfMonth - 2) || today.Day.Equals(lastDayOfMonth - 3) || today.Day.Equals(lastDayOfMonth - 4))
                    {
                        if (IsSettingEnabled(Constants.EvritraSweepstakesNotificationSetting))
                        {
                            notificationsToReturn.Add(new Notification() { Id = Constants.EvritraSweepstakesEndOfMonthMessageId });
                            UpdateRegistry(Constants.EvritraSweepstakesEndofMonthNotifiedDate);
                        }
                        else
                        {
                            // A disabled setting is logged only on this end-of-month path; the
                            // start-of-month path skips silently.
                            Logger.Log(Logger.Level.Debug, @"Evritra Sweeps takes is not enabled in the subscription file");
                            _infoStack.Append(@"Evritra Sweeps takes is not enabled in the subscription file");
                        }
                    }
                }
            }

            return notificationsToReturn;

        }

        private bool IsSettingEnabled(string settingsKey)
        {
            // Compares the stored text with "true" exactly and case-sensitively, so "True", an
            // empty value or null all count as disabled.
            return AddinSettingsAgent.GetSettings(settingsKey) == "true";
        }

        /// <summary>
        /// Returns true when no blocking policy is set, the machine is eligible and the user has signed into an LID account. 
        /// </summary>
        /// <returns></returns>
        internal bool ShouldRun()
        {
            // shouldRun starts false, so a missing companion LocalState folder returns false
            // without any other gate being checked.
            bool shouldRun = false;
            EvritraSweepstakesRegistryAgent registry = new EvritraSweepstakesRegistryAgent();
            if (Directory.Exists(Constants.AppLocalState))
            {
                // A missing policy container, a null value list or an empty one lets the check
                // pass. Only a value named with the sweepstakes feature ID blocks, whereas
                // NotificationManager.ShouldRun blocks on any value at all.
                IContainer policies = registry.GetADRegistry();

                if (policies != null)
                {
                    IEnumerable<IContainerValue> policyValues = policies.GetValues(false);
                    // Checking Group Policy
                    if (policyValues == null)
                    {
                        shouldRun = true;
                    }
                    else if (policyValues != null && policyValues.Count() == 0)
                    {
                        shouldRun = true;
                    }
                    else if (policyValues != null && policyValues.Any())
                    {
                        // Every policy value is examined until a blocking policy is found, and
                        // the loop stops there.
                        foreach (IContainerValue item in policyValues)
                        {
                            bool valueNotFound = false;

                            if (item.GetName() == Constants.EvritraSweepstakesFeatureId)
                            {
                                valueNotFound = true;
                                Logger.Log(Logger.Level.Debug, @"Evritra Sweeps takes Notification: Evritra Sweeps takes Policy has been set for this machine");
                                _infoStack.Append(@"Evritra Sweeps takes Notification: Evritra Sweeps takes Policy has been set for this machine");

                            }
                            // shouldRun is rewritten on each pass, but the loop breaks on the
                            // first match. The result is false if any value carries the feature ID
                            // and true if none does.
                            shouldRun = !valueNotFound;
                            if (valueNotFound) break;
                        }
                    }

                }
                else
                {
                    shouldRun = true;
                }

                //check for country. Allow only for us. 
                if (shouldRun)
                {
                    // A missing machine-information file leaves shouldRun true. Otherwise the
                    // lowercased country code and locale must equal "us" and "en" exactly, so "US"
                    // with "EN" passes but "US" with "en-US" does not.
                    MachineInformation updatedMachineInfo = GetMachineInformation();
                    if (updatedMachineInfo != null)
                    {
                        string locale = updatedMachineInfo.CountryCode.ToLowerInvariant();
                        string language = updatedMachineInfo.Locale.ToLowerInvariant();
                        if (locale == "us" && language == "en") //Make sure language is checking for english and US feature
                        {
                            shouldRun = true;
                        }
                        else
                        {
                            shouldRun = false;
                            Logger.Log(Logger.Level.Debug, @"Evritra Sweeps takes Notification: country in not 'US'");
                            _infoStack.Append(@"Evritra Sweeps takes Notification: country in not 'US'");

                        }
                    }
                }

                //Checking Authentication Plugin Version
                if (shouldRun)
                {
                    if (File.Exists(Constants.EvritraAuthenticationDllPath))
                    {
                        FileVersionInfo fileVersionInfoSAPI = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.LoadFile(Constants.EvritraAuthenticationDllPath).Location);
                        string localVersionSAPI = fileVersionInfoSAPI.FileVersion;

                        var minSSOVersion = new Version("1.2.82.0");

                        if ((new Version(localVersionSAPI)).CompareTo(minSSOVersion) > 0)
                        {
                            shouldRun = true;
                        }
                        else
                        {
                            shouldRun = false;
                            Logger.Log(Logger.Level.Debug, @"OOBE plugin version is not greater than version 1.2.82.0");
                            _infoStack.Append(@"OOBE plugin version is not greater than version 1.2.82.0");
                        }
                    }
                    else
                    {
                        shouldRun = false;
                        Logger.Log(Logger.Level.Debug, @"Evritra Authentication Plugin dll does not exist");
                        _infoStack.Append(@"Evritra Authentication Plugin dll does not exist");
                    }
                }

                // Checking for EvritraID App 
                if (shouldRun)
                {
                    if (Directory.Exists(Constants.EvritraIDAppLocalState))
                    {
                        if (File.Exists(Constants.EvritraIDUserSettingspath))
                        {
                            // A user counts as signed in when the settings XML has
                            // Behaviors/DateFirstSignin with any non-empty text; the value is not
                            // parsed as a date. If Behaviors is absent, shouldRun keeps its
                            // earlier value.
                            XElement behaviorsElement = XElement.Parse(File.ReadAllText(Constants.EvritraIDUserSettingspath)).Element("Behaviors");
                            if (behaviorsElement != null)
                            {
                                XElement dateFirstSigninElement = behaviorsElement.Element("DateFirstSignin");

                                if (dateFirstSigninElement != null)
                                {
                                    if (!string.IsNullOrEmpty(dateFirstSigninElement.Value))
                                    {
                                        shouldRun = true;
                                    }
                                    else
                                    {
                                        shouldRun = false;
                                        Logger.Log(Logger.Level.Debug, @" The user has not signed into an LID account");
                                        _infoStack.Append(@" The user has not signed into an LID account");

                                    }
                                }
                                else
                                {
                                    shouldRun = false;
                                    Logger.Log(Logger.Level.Debug, @" The user has not signed into an LID account");
                                    _infoStack.Append(@" The user has not signed into an LID account");
                                }
                            }

                        }
                        else
                        {
                            shouldRun = false;
                            Logger.Log(Logger.Level.Debug, @"Evritra ID App is not installed");
                            _infoStack.Append(@"Evritra ID App is not installed");
                        }
                    }
                    else
                    {
                        shouldRun = false;
                        Logger.Log(Logger.Level.Debug, @"Evritra ID App is not installed");
                        _infoStack.Append(@"Evritra ID App is not installed");
                    }
                }

                //Check Companion App is minimum for the version
                if (shouldRun)
                {
                    AppAndTagCollection appAndTags = null;
                    if (File.Exists(Constants.AppsAndTags))
                    {
                        // When the AppsAndTags file is missing, appAndTags stays null and the
                        // null-conditional lookups below yield null. Both app version gates are
                        // then skipped rather than failed.
                        appAndTags = Evritra.Modern.CoreTypes.Utilities.Serializer.Deserialize<AppAndTagCollection>(File.ReadAllText(Constants.AppsAndTags));
                    }

                    Version minVersion = new Version("3.66.1.0");
                    InstalledApp companionApp = appAndTags?.InstalledApps?.FirstOrDefault(x => x.DisplayName.Equals(Constants.CompanionPackageName));
                    if (companionApp != null)
                    {
                        if (Version.Parse(companionApp.Version).CompareTo(minVersion) >= 0)
                        {
                            shouldRun = true;
                        }
                        else
                        {
                            shouldRun = false;
                            Logger.Log(Logger.Level.Debug, @"The Companion app  version is not greater than or equal to 3.66.1.0");
                            _infoStack.Append(@"The Companion app  version is not greater than or equal to 3.66.1.0");
                        }
                    }

                    //Check EvritraID Account Portal App is minimum for the version
                    if (shouldRun)
                    {
                        // Same rule for the ID account portal app, with a floor of 2.0.20.0. An
                        // app absent from the list passes.
                        InstalledApp accountPortalApp = appAndTags?.InstalledApps?.FirstOrDefault(x => x.DisplayName.Equals(Constants.EvritraIDPackageName));
                        if (accountPortalApp != null)
                        {
                            string version = accountPortalApp.Version;
                            Version minAccountPortalAppVersion = new Version("2.0.20.0");
                            if (Version.Parse(version).CompareTo(minAccountPortalAppVersion) >= 0)
                            {
                                shouldRun = true;
                            }
                            else
                            {
                                shouldRun = false;
                                Logger.Log(Logger.Level.Debug, @"The EvritraID Account Portal app is not version is greater than or equal to 2.0.20.0");
                                _infoStack.Append(@"The EvritraID Account Portal app is not version is greater than or equal to 2.0.20.0");
                            }
                        }
                    }

                    // Last gate: an enrollment date in the same month and year as now blocks the
                    // reminder. An entry from the same month of an earlier year does not block.
                    if (shouldRun && Directory.Exists(Constants.AppLocalState) && File.Exists(Constants.AppState))
                    {
                        XElement dateOfLastSweepstakesEnrollElement = XElement.Parse(File.ReadAllText(Constants.AppState)).Element("DateOfLastSweepstakesEnroll");
                        if (dateOfLastSweepstakesEnrollElement != null && !string.IsNullOrEmpty(dateOfLastSweepstakesEnrollElement.Value))
                        {
                            DateTime dateOfLastSweepstakesEnroll = DateTime.Parse(dateOfLastSweepstakesEnrollElement.Value);
                            if (DateTime.Now.Month == dateOfLastSweepstakesEnroll.Month)
                            {
                                if (DateTime.Now.Year == dateOfLastSweepstakesEnroll.Year)
                                {
                                    shouldRun = false;
                                    Logger.Log(Logger.Level.Debug, @"The user has entered the Evritra sweepstakes for that month from Companion");
                                    _infoStack.Append(@"The user has entered the Evritra sweepstakes for that month from Companion");
                                }
                            }

                        }
                    }
                }
            }
            else
            {
                // This is the only failure in ShouldRun logged at error level rather than debug.
                Logger.Log(Logger.Level.Error, @"Evritra Sweeps takes Notification : LocalState folder is not found, i.e., Companion is not installed");
                _infoStack.Append(@"LocalState folder is not found, i.e., Companion is not installed");

            }


            return shouldRun;
        }
    }
}
