using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using UsageReminder;
using UsageReminder.Model;
using UsageReminder.Utilities;
using Evritra.Modern.CoreTypes.Contracts.SystemInformation;
using MachineInformation = Evritra.Modern.CoreTypes.Contracts.SystemInformation.MachineInformation;
using Evritra.Modern.CoreTypes.Utilities;
using Evritra.Modern.Utilities.Services;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.Modern.CoreTypes.Models.AppTagList;

namespace UsageReminder.Services
{
    /// <summary>
    /// This class evaluates the need of displaying the Device Refresh notification
    /// and appends the notification if necessary.
    /// </summary>
    public class DeviceRefreshAgent
    {
        /// <summary>
        /// Current stack of information about Usage Reminder notifications
        /// </summary>
        private readonly InformationStack _infoStack;

        /// <summary>
        /// Creates an instance of DeviceRefreshAgent
        /// </summary>
        /// <param name="infostack">Current stack of information</param>
        public DeviceRefreshAgent(InformationStack infostack)
        {
            _infoStack = infostack;
        }

        /// <summary>
        ///   Method gets the preload date from AppTags.
        /// </summary>
        /// <returns></returns>
        internal string GetDeviceRefreshAge()
        {
            // The preload date is read only when the DeviceRefresh notification is switched on in
            // the add-in settings; otherwise null is returned without touching AppsAndTags.xml.
            if (IsNotificationEnabled())
            {
                string deviceRefreshAge = GetAgeFromAppsAndTags();
                    // An empty string here means either the file is missing or it has no
                    // PreloadDate tag; both cases end in null for the caller.
                    if (!String.IsNullOrEmpty(deviceRefreshAge))
                    {
                        return deviceRefreshAge;
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Info, "Device Refresh: PreloadDate is not present in AppsAndTags.xml");
                        _infoStack.Append("PreloadDate is not present in AppsAndTags.xml");
                    }                   
            }
            return null;
        }

        /// <summary>
        /// Method gets the "PreloadDate" value from Tag collection.
        /// </summary>
        /// <returns>string containing the date</returns>
        private string GetAgeFromAppsAndTags()
        {
            // A null collection means the file does not exist; a file that exists but fails to
            // deserialize is not handled here.
            AppAndTagCollection appsAndTagCollection = ReadAppAndTagFromDisk();
            if (appsAndTagCollection != null)
            {
                foreach (var tag in appsAndTagCollection.Tags)
                {
                    // The first tag whose key matches wins; later duplicates are ignored.
                    if (tag.Key == Constants.DeviceRefreshPreloadDate)
                    {
                        return tag.Value;
                    }
                    
                }
            }
            else
            {
                Logger.Log(Logger.Level.Info, "Device Refresh: AppsAndTags.xml file doesn't exist");
                _infoStack.Append("AppsAndTags.xml file doesn't exist");
            }
             return string.Empty;
        }

        /// <summary>
        /// Calculates the if the system is older than the specified threshold.
        /// </summary>
        /// <param name="expDate">Preload Date</param>
        /// <returns>
        /// If it is older than the specified time setting, returns true.
        /// </returns>
        internal bool IsSystemOlderThanThreshold(DateTime expDate)
        {  
            // Age is measured from the current local time, so a preload date in the future gives a
            // negative span and never passes the threshold.
            TimeSpan executionDateDifference = DateTime.Now - expDate;
            // Whole years only, with 365-day years: 700 days gives 1 year, which gives 12 months,
            // so the age in months always moves in steps of 12.
            int yearDiff = (int)executionDateDifference.TotalDays / 365;
            // Because months are derived from whole years, a machine 23 months old still counts as
            // 12 months against the threshold.
            int MonDiff = yearDiff * 12; 
            if (MonDiff >= Constants.DeviceRefreshAge)
            {
                // The system is older than the threshold.
                return true;
            }

            _infoStack.Append($"The system with age {MonDiff} months is not older than the threshold {Constants.DeviceRefreshAge} moths");
            return false;
        }

        /// <summary>
        /// Sets the notified flag in the registry.
        /// </summary>
        internal void NotifyRegistry()
        {
            // Writing "true" here is what makes ShouldRun return false on every later run, so the
            // device refresh prompt appears at most once per machine.
            DeviceRefreshRegistryAgent deviceRefreshRegistryAgent = new DeviceRefreshRegistryAgent();
            deviceRefreshRegistryAgent.SetRegistryValues(Constants.IsDeviceRefreshNotified, "true");
        }

        /// <summary>
        /// Reads the installed applications and tags from the disk
        /// </summary>
        /// <returns>AppAndTagCollection containing the apps and tags</returns>
        private AppAndTagCollection ReadAppAndTagFromDisk()
        {
            AppAndTagCollection appsAndTagCollection = null;
            // Returns null when the file is absent; callers treat null as "no data", not as an
            // error.
            if (File.Exists(Constants.AppsAndTags))
            {
                appsAndTagCollection = Evritra.Modern.Utilities.Services.Serializer.Deserialize<AppAndTagCollection>(File.ReadAllText(Constants.AppsAndTags));
            }

            return appsAndTagCollection;
        }

        /// <summary>
        /// Determines if the notification should be shown.
        /// </summary>
        /// <returns>
        /// If the notification should be shown, returns true.
        /// </returns>
        internal bool ShouldRun()
        {
            bool deviceRefreshPolicyValue = false;
            // Without the LocalState folder the policy value stays false, so the whole method
            // returns false regardless of registry or locale.
            if (Directory.Exists(Constants.AppLocalState))
            {


                DeviceRefreshRegistryAgent deviceRefreshRegistryAgent = new DeviceRefreshRegistryAgent();
                Evritra.Modern.Utilities.Services.Wrappers.Settings.IContainer container = deviceRefreshRegistryAgent.GetADRegistry();
                if (container != null)
                {
                    // A null or empty value list is read as "no policy set" and allows the notification.
                    IEnumerable<Evritra.Modern.Utilities.Services.Wrappers.Settings.IContainerValue> list = container.GetValues(false);
                    if (list == null || !list.Any()) 
                    {
                        deviceRefreshPolicyValue = true;
                    }
                    else if(list != null && list.Any()) 
                    {
                        foreach (Evritra.Modern.Utilities.Services.Wrappers.Settings.IContainerValue value in list)
                        {
                            bool deviceFreshkey = false;

                            if (value.GetName() == Constants.DeviceRefreshFeatureId)
                            {
                                deviceFreshkey = true;

                                Logger.Log(Logger.Level.Info, "Device Refresh: Device Refresh Policy has been set for this machine");
                                _infoStack.Append("Device Refresh Policy has been set for this machine");
                            }
                            // The value flips on each entry and the loop stops at the first match,
                            // so it ends false only when the feature id is present; any other set
                            // of names leaves it true.
                            deviceRefreshPolicyValue = !deviceFreshkey;
                            if (deviceFreshkey)
                            {
                                break;
                            }

                        }
                    }
                }
                else
                {
                    // No admin container at all means no policy restriction, so the notification
                    // is allowed.
                    deviceRefreshPolicyValue = true;
                }
               
            }
            else
            {
                Logger.Log(Logger.Level.Info, "Device Refresh: LocalState folder is not found, i.e., Companion is not installed");
                _infoStack.Append("LocalState folder is not found, i.e., Companion is not installed");
            }

            if (deviceRefreshPolicyValue)
            {
                DeviceRefreshRegistryAgent deviceRefreshRegistryAgent = new DeviceRefreshRegistryAgent();
                string deviceRefreshNotified = deviceRefreshRegistryAgent.GetRegistryValue(Constants.IsDeviceRefreshNotified);
                // Only the exact lowercase string "true" counts as already notified; any other
                // stored text lets the prompt show again.
                if (!String.IsNullOrEmpty(deviceRefreshNotified) && deviceRefreshNotified == "true")
                {
                    deviceRefreshPolicyValue = false;
                    Logger.Log(Logger.Level.Info, "Device Refresh: Device Refresh Notification has already popped");
                    _infoStack.Append("Device Refresh Notification has already popped");
                }
            }

            if (deviceRefreshPolicyValue)
            {
                // check if country is US and locale is EN
                MachineInformation machineInfo = GetMachineInformation();
                // A missing machine information file skips the locale check and leaves the
                // notification allowed.
                if (machineInfo != null)
                {
                    // Both locale "en" and country "us" are required, compared case-insensitively;
                    // a null Locale or CountryCode would throw here.
                    if (machineInfo.Locale.ToString().ToLowerInvariant() != "en" ||
                       machineInfo.CountryCode.ToString().ToLowerInvariant() != "us")
                    {
                        deviceRefreshPolicyValue = false;
                        Logger.Log(Logger.Level.Info, "Device Refresh: The locale or country in machineInformation.xml is not English (en) and us");
                        _infoStack.Append("The locale in machineInformation.xml is not English (en) and us");
                    }
                }
            }

            return deviceRefreshPolicyValue;
        }

        /// <summary>
        /// Indicates if notification is enabled in settings file.
        /// </summary>
        /// <returns>True if notification is enabled, false otherwise.</returns>
        private bool IsNotificationEnabled()
        {
            // The setting must be exactly the string "true"; a missing or differently cased value
            // disables the notification.
            if (AddinSettingsAgent.GetSettings(string.Format("TalviRio.Notifications.{0}.IsEnabled", "DeviceRefresh")) == "true")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///  Gets the machine information from disk
        /// </summary>
        internal MachineInformation GetMachineInformation()
        {
            MachineInformation machineData = null;
            if (File.Exists(Constants.MachineInformation))
            {
                machineData = Evritra.Modern.Utilities.Services.Serializer.Deserialize<MachineInformation>(File.ReadAllText(Constants.MachineInformation));
            }

            return machineData;
        }


        /// <summary>
        /// Gets the Notification with correct id
        /// </summary>
        /// <returns>Returns the Notification</returns>
        internal Notification GetNotification()
        {
            // The notification carries only the message id; the caller supplies everything else.
            return new Notification { Id = Constants.DeviceRefreshMessageId };
        }
    }
}
