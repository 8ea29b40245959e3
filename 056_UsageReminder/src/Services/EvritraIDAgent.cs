using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UsageReminder.Model;
using UsageReminder.Utilities;
using Evritra.Modern.CoreTypes.Models.AppTagList;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using EvritraContract = Evritra.Modern.CoreTypes.Contracts.SystemInformation;
using System.Reflection;

namespace UsageReminder.Services
{
    /// <summary>
    /// This class evaluates the need of displaying the Evritra ID notification
    /// and appends the notification if necessary.
    /// </summary>
    public class EvritraIDAgent
    {
        /// <summary>
        /// Current stack of information about Usage Reminder notifications
        /// </summary>
        private readonly InformationStack _infoStack;

        /// <summary>
        /// Creates an instance of EvritraIDAgent
        /// </summary>
        /// <param name="infoStack">Current stack of information</param>
        public EvritraIDAgent(InformationStack infoStack)
        {
            // The stack is shared with the caller, which can read back every reason string that a
            // failing check appends here.
            _infoStack = infoStack;
        }

        /// <summary>
        /// Updates the registry to indicate that the notification 
        /// has already been.
        /// </summary>
        internal void UpdateRegistry(String evritraIDNotificationDate)
        {
            EvritraIDRegistryAgent evritraIDRegistryAgent = new EvritraIDRegistryAgent();
            // Stores the current time, formatted with Constants.DateTimeFormat, under the given
            // registry value name. GetNotifications later reads these values back with
            // DateTime.Parse and Convert.ToDateTime, so the format must stay parseable.
            evritraIDRegistryAgent.SetRegistryValues(evritraIDNotificationDate,DateTime.Now.ToString(Constants.DateTimeFormat));
        }

        /// <summary>
        /// Returns a Evritra Notification message.
        /// If no notification should be displayed, returns an empty notification.
        /// </summary>
        /// <returns>Returns a populated notification object if 
        /// the notification should be shown. Otherwise, returns an empty notification.</returns>
        internal Notification GetNotifications()
        {
            // If any check fails this object is returned as is, with no Id, so callers get an
            // empty notification rather than null.
            Notification notification = new Notification();

                EvritraIDRegistryAgent evritraIdRegAgent = new EvritraIDRegistryAgent();

            bool showNotification = true;
            if (showNotification)
            {
                /* Checks that the notifier should still be shown. If 3 months have passed
                 since the first notification, it is no longer shown. */
                string EvritraIDFirstTimeNotifiedDateString = evritraIdRegAgent.GetRegistryValue(Constants.EvritraIDFirstTimeNotifiedDate);
                if (!String.IsNullOrEmpty(EvritraIDFirstTimeNotifiedDateString))
                {
                    // Checks if it's been 3 months since the first notification.
                    DateTime EvritraIDFirstTimeNotifiedDate = DateTime.Parse(EvritraIDFirstTimeNotifiedDateString);
                    // AddMonths keeps the day of the month and clamps it to the last day when the
                    // target month is shorter.
                    DateTime threeMonthsAfterFirstOOBELaunch = EvritraIDFirstTimeNotifiedDate.AddMonths(3);
                    if (DateTime.Now > threeMonthsAfterFirstOOBELaunch)
                    {
                        showNotification = false;
                            Logger.Log(Logger.Level.Info, "The user has not signed into an LID account after 3 months");
                            _infoStack.Append("The user has not signed into an LID account after 3 months");
                        }
                    }
            }

            if (showNotification)
            {
                /* Checks that the notifier shouldn't be shown. the first time the message is notified, 
                the condition should be true as first condition. */
                string EvritraIDNotifiedDateLocalDB = evritraIdRegAgent.GetRegistryValue(Constants.EvritraIDNotifiedDate);
                // An empty value means no notification has been recorded, so the spacing and
                // monthly-count checks are skipped and showNotification stays true.
                if (!String.IsNullOrEmpty(EvritraIDNotifiedDateLocalDB))
                {
                    // Days counts whole days only, so a gap of 6 days and 23 hours gives 6 and
                    // blocks the notification.
                    TimeSpan dateDifference = DateTime.Now - Convert.ToDateTime(EvritraIDNotifiedDateLocalDB);
                    // Checks that the messages are at a minimum of 7 days apart.
                    if (dateDifference.Days >= 7)
                    {
                        // To reset after next month. 
                        if (!System.DateTime.Now.Month.Equals(Convert.ToDateTime(EvritraIDNotifiedDateLocalDB).Month) ||
                            !System.DateTime.Now.Year.Equals(Convert.ToDateTime(EvritraIDNotifiedDateLocalDB).Year))
                        {
                            // Setting the count back to 0 when the last notification fell in a
                            // different month or year makes the limit of three apply per calendar
                            // month. For example, a count of 3 from the previous month is reset
                            // here and read back as 0 below.
                            evritraIdRegAgent.SetRegistryValues(Constants.EvritraIDNotificationCount, "0");
                        }

                        short noOfTimesNotified = 0;
                        string EvritraIDNotificationCount = evritraIdRegAgent.GetRegistryValue(Constants.EvritraIDNotificationCount);
                        if (!String.IsNullOrEmpty(EvritraIDNotificationCount))
                        {
                            // If TryParse fails it sets the out value to 0, so an unreadable count
                            // is treated as zero.
                            short.TryParse(EvritraIDNotificationCount, out noOfTimesNotified);
                        }

                        // Stored counts of 0, 1 or 2 allow the notification, and 3 or more block
                        // it.
                        if (noOfTimesNotified < 3)
                        {
                            showNotification = true;

                        }
                        else
                        {
                            showNotification = false;
                                Logger.Log(Logger.Level.Info, "Notification has already appeared 3 times in this month");
                                _infoStack.Append("Notification has already appeared 3 times in this month");
                            }
                    }
                    else
                    {
                        showNotification = false;
                            Logger.Log(Logger.Level.Info, "Evritra ID Notification should appear for Every 7 days");
                            _infoStack.Append("Evritra ID Notification should appear for Every 7 days");
                        }
                    }
                }
            
            string evritraIDNotificationSetting = Constants.EvritraIDNotificationSetting;
            // The setting is checked after the registry rules, so their reasons are still logged
            // even when the setting is off.
            if (showNotification && IsSettingEnabled(evritraIDNotificationSetting))
            {
                notification = new Notification();
                notification.Id = Constants.EvritraIDMessageId;
                // The last-notified date is stamped before the count is updated, so the next
                // seven-day check measures from this call.
                UpdateRegistry(Constants.EvritraIDNotifiedDate);


                // The count is read again here because the monthly reset above may have changed it
                // to "0".
                string noOfTimesNotified = evritraIdRegAgent.GetRegistryValue(Constants.EvritraIDNotificationCount);
                short noOfTimesNotifiedCount = 0;
                if (!String.IsNullOrEmpty(noOfTimesNotified))
                {
                    short.TryParse(noOfTimesNotified, out noOfTimesNotifiedCount);
                }
                else
                {
                    // Only an empty count marks the first notification ever, and that is when the
                    // first-notified date is stamped to start the three-month window. After a
                    // monthly reset the count is "0", not empty, so this date is not overwritten.
                    UpdateRegistry(Constants.EvritraIDFirstTimeNotifiedDate);
                }
                // For example, a stored "2" becomes "3", which blocks any further notification for
                // the rest of that month.
                evritraIdRegAgent.SetRegistryValues(Constants.EvritraIDNotificationCount, (noOfTimesNotifiedCount + 1).ToString());
            }


            return notification;
        }

        /// <summary>
        /// Indicates if notification is enabled in settings file.
        /// </summary>
        /// <returns>True if notification is enabled, false otherwise.</returns>
        private bool IsSettingEnabled(string settingsKey)
        {
            // The comparison is exact and case-sensitive, so a value such as "True" counts as
            // disabled.
            if (AddinSettingsAgent.GetSettings(settingsKey) == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines if the notification should be shown.
        /// </summary>
        /// <returns>
        /// If the notification should be shown, returns true.
        /// </returns>
        internal bool ShouldRun()
        {
            bool shouldRun = false;

            EvritraSweepstakesRegistryAgent evritraSweepstakesRegAgent = new EvritraSweepstakesRegistryAgent();
            if (File.Exists(Constants.EvritraAuthenticationDllPath))
            {
                // The assembly is loaded into this process from the path only to reach its file,
                // whose FileVersion string is then parsed into a Version.
                string fileVersion = FileVersionInfo.GetVersionInfo((Assembly.LoadFile(Constants.EvritraAuthenticationDllPath)).Location).FileVersion;
                Version thresholdVersion = new Version("1.2.82.0");
                if (new Version(fileVersion).CompareTo(thresholdVersion) > 0)
                {
                    shouldRun = true;
                }
                else
                {
                    shouldRun = false;
                        Logger.Log(Logger.Level.Info, "OOBE plugin version is not greater than version 1.2.82.0");
                        _infoStack.Append("OOBE plugin version is not greater than version 1.2.82.0");
                    } 
            }
            else
            {
                shouldRun = false;
                    Logger.Log(Logger.Level.Info, "Evritra Authentication Plugin dll does not exist");
                    _infoStack.Append("Evritra Authentication Plugin dll does not exist");
                }
            
            if (shouldRun)
            {
                if (Directory.Exists(Constants.EvritraIDAppLocalState))
                {
                    // If the user settings file is missing, or it has no Behaviors element,
                    // shouldRun stays true.
                    if (File.Exists(Constants.EvritraIDUserSettingspath))
                    {
                        XElement root = XElement.Parse(File.ReadAllText(Constants.EvritraIDUserSettingspath));
                        XElement Behavior = root.Element("Behaviors");

                        if (Behavior != null)
                        {
                            XElement dateFirstSignin = Behavior.Element("DateFirstSignin");
                            // Any non-empty DateFirstSignin text counts as signed in; the text is
                            // not parsed as a date.
                            if (dateFirstSignin != null && !String.IsNullOrEmpty(dateFirstSignin.Value))
                            {
                                shouldRun = false;
                                    Logger.Log(Logger.Level.Info, "The user has signed into an LID account");
                                    _infoStack.Append("The user has signed into an LID account");
                                }
                            else
                            {
                                shouldRun = true;
                            }
                        }
                    }
                }
                else
                {
                    shouldRun = false;
                        Logger.Log(Logger.Level.Info, "The evritra ID App is not installed");
                        _infoStack.Append("The evritra ID App is not installed");
                    }
                }
            
                if (shouldRun)
                {
                    AppAndTagCollection appsAndTagCollection = null;
                if (File.Exists(Constants.AppsAndTags))
                {
                    appsAndTagCollection = Serializer.Deserialize<AppAndTagCollection>(File.ReadAllText(Constants.AppsAndTags));
                }

                // The app is matched by an exact DisplayName. If AppsAndTags is missing or the app
                // is not listed, evritraID is null and shouldRun stays true.
                InstalledApp evritraID = appsAndTagCollection?.InstalledApps?.FirstOrDefault(x => x.DisplayName.Equals(Constants.EvritraIDPackageName));
                if (evritraID != null)
                {
                    var version = evritraID.Version;
                    var EvritraIDAccountPortalThresholdVersion = new Version("2.0.20.0");
                    if (Version.Parse(version).CompareTo(EvritraIDAccountPortalThresholdVersion) >= 0)
                    {
                        shouldRun = true;
                    }
                    else
                    {
                        shouldRun = false;
                            Logger.Log(Logger.Level.Info, "The EvritraID Account Portal app is version is not greater than or equal to 2.0.20.0");
                            _infoStack.Append("The EvritraID Account Portal app is version is not greater than or equal to 2.0.20.0");
                        }
                    }
                }

                if (shouldRun)
                {
                    EvritraContract.MachineInformation machineInfo = GetMachineInformation();
                // ToLowerInvariant makes the match case-insensitive. Without machine information
                // the country check is skipped and shouldRun stays unchanged.
                if (machineInfo != null && machineInfo.CountryCode.ToLowerInvariant() == "cn")
                {
                    shouldRun = false;
                        Logger.Log(Logger.Level.Info, "Evritra ID  Notification: country in 'CN'");
                        _infoStack.Append("Evritra ID  Notification: country in 'CN'");
                    }
                }

            return shouldRun;
        }


        /// <summary>
        ///  Gets the machine information from disk
        /// </summary>
        internal EvritraContract.MachineInformation GetMachineInformation()
        {
            EvritraContract.MachineInformation machineData = null;
            if (File.Exists(Constants.MachineInformation))
            {
                // Returns null when the file is absent, which callers must check before using the
                // result.
                machineData = Evritra.Modern.Utilities.Services.Serializer.Deserialize<EvritraContract.MachineInformation>(File.ReadAllText(Constants.MachineInformation));
            }
            return machineData;
        }
    }
}
