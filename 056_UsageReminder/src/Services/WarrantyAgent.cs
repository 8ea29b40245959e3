/*
 * Decides whether to show the warranty expiration notification and keeps its state in the registry
 * through a WarrantyRegistryAgent. The expiration date comes from a registry cache or, failing
 * that, from the warranty web service queried with the machine's serial number, and a fetched date
 * is written back to the cache. DoesWarrantyExpiresSoon compares the days left with the descending
 * intervals from cloud settings and records the interval that fired and the display date. It also
 * sets DaysExpire, which GetNotification places in the message, so it must run first. ShouldRun
 * and WarrantyCheckSupported gate the flow on policy and on an earlier not-supported result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UsageReminder.EServicesApi.Warranty.V1.Models;
using UsageReminder.EServicesApi.Warranty.V1.Services;
using Evritra.Modern.Utilities.Services.Wrappers.Settings;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using UsageReminder.Model;
using System.Threading.Tasks;
using System.IO;
using System.Net;

namespace UsageReminder.Services
{
    /// <summary>
    /// Popup Notification for Warranty Expiration.
    /// Gets the Warranty Expiration Date and RTCP Expiration Date for the given machine. 
    /// Finds the next notification date and adds the Corresponding Notification to the list.
    /// Gets the message detailes for the notification, i.e., message template, title.
    /// </summary>
    public class WarrantyAgent
    {
        /// <summary>
        /// Whole days left, as text, set as a side effect of DoesWarrantyExpiresSoon; it stays null
        /// until that method runs.
        /// </summary>
        public string DaysExpire { get; set; }

        /// <summary>
        /// Every registry read and write in this class goes through this agent: the date cache, the
        /// interval, the display date and count, and the not-supported flag.
        /// </summary>
        private WarrantyRegistryAgent warrantyRegistryAgent = new WarrantyRegistryAgent();

        /// <summary>
        /// Client for the web warranty lookup made in GetWarrantyInformationAsync.
        /// </summary>
        private SupportAPIWarrantyAgent warrantyAgent = new SupportAPIWarrantyAgent();

        /// <summary>
        /// Diagnostic sink supplied by the caller; this class only appends to it.
        /// </summary>
        private readonly InformationStack _infoStack;

        public WarrantyAgent(InformationStack infoStack)
        {
            _infoStack = infoStack;
        }

        /// <summary>
        /// Get Warranty expiration Date
        /// </summary>
        /// <param name="useCacheIfAvaialble"></param>
        /// <returns></returns>
        public async Task<DateTime?> GetWarrantyExpirationDateAsync(bool useCacheIfAvaialble)
        {
            // With the cache allowed, a stored date wins and the service is asked only when the
            // cache is empty. Passing false always queries the service.
            if (useCacheIfAvaialble)
            {
                var warrantyExpirationDate = GetWarrantyExpiraitonDateFromCache();
                if (!warrantyExpirationDate.HasValue)
                {
                    warrantyExpirationDate = await ReadWarrantyFromMachineConfig();
                }
                else
                {
                    Logger.Log(Logger.Level.Information, "Warranty Information: Retrieved Expiration Date from Cache (Registry)");
                    _infoStack.Append( "Warranty Information: Retrieved Expiration Date from Cache (Registry)");
                }

                return warrantyExpirationDate;
            }
            else
            {
                return await ReadWarrantyFromMachineConfig();
            }
        }

        /// <summary>
        /// reads warranty from machine configurations
        /// </summary>
        /// <returns></returns>
        private async Task<DateTime?> ReadWarrantyFromMachineConfig()
        {
            // Null is returned when the machine information, the warranty status or its date text
            // is missing; otherwise the parsed date is returned.
            DateTime warrantyExpirationDate = new DateTime();

            var machineInfo = warrantyRegistryAgent.GetMachineInformation();

            if (machineInfo != null)
            {
                var warrantyStatus = await GetWarrantyInformationAsync(machineInfo.SerialNumber);

                if (warrantyStatus != null)
                {
                    string dateString = string.Empty;

                    // An empty string here counts as no date and leads to a null result.
                    dateString = warrantyStatus.ExpirationDate.ToString();
                    // Because of short-circuit evaluation, the registry flag is written only for
                    // an extended warranty, and the log line appears only when that write
                    // succeeds.
                    if (warrantyStatus.IsWarrantyExtended && SetExtendedWarrantyFlag("true"))
                    {
                        Logger.Log(Logger.Level.Information, "Warranty Notification: isWarrantyExtended flag is set to true");
                        _infoStack.Append("isWarrantyExtended flag is set to true");
                    }
                    // A gap in the warranty is only logged; the date is still used.
                    if (warrantyStatus.Status == BasicSystemWarrantyStatus.WarrantyStatus.GapInWarranty)
                    {
                        Logger.Log(Logger.Level.Information, "Warranty Notification: There is a gap in the warraties");
                        _infoStack.Append("There is a gap in the warranty");
                    }

                    if (!string.IsNullOrEmpty(dateString))
                    {
                        DateTime.TryParse(dateString, out warrantyExpirationDate);

                        // The cache is overwritten even when it already held a value, which is how
                        // a call with useCacheIfAvaialble false refreshes it.
                        if (SetWarrantyExpirationDateCache(warrantyExpirationDate))
                        {
                            Logger.Log(Logger.Level.Information, "Warranty Notification: Warranty Registry Cache has been set with Expiration Date as " + warrantyExpirationDate.ToString());
                            _infoStack.Append("Warranty Registry Cache has been set with Expiration Date as " + warrantyExpirationDate.ToString());
                        }
                        return warrantyExpirationDate;
                    }
                    else
                    {
                        Logger.Log( Logger.Level.Information, "Warranty Information: Warranty Expiration Date in MachineInformation.xml file is null or empty");
                        _infoStack.Append("Warranty Expiration Date in MachineInformation.xml file is null or empty");
                        
                    }
                }
                else
                {
                    Logger.Log(Logger.Level.Information, "Warranty Information: WarrantyStatus object is null");
                    _infoStack.Append("WarrantyStatus object is null");                    

                }
            }  
            return null;

        }

        /// <summary>
        /// Reads DaysExpire, so DoesWarrantyExpiresSoon must run first or the %days% resource is
        /// null.
        /// </summary>
        internal Notification GetNotification()
        {
            Notification notification = new Notification()
            {
                Id = Constants.WarrantyMessageId,
                Resources = new Dictionary<string, string>
                {
                    { "%days%", DaysExpire }
                }
            };
            return notification;
        }

        /// <summary>
        /// Validates if the Warranty Expiration Date is under Notification interval,
        /// also finds immediate notification Interval and sets it to Registry.
        /// </summary>
        /// <param name="expDate"></param>
        /// <returns></returns>
        internal bool DoesWarrantyExpiresSoon(DateTime expDate)
        {
            bool doesWarrantyExpiresSoon = false;

            // Uses local time and gives fractional days. DaysExpire rounds them to the nearest
            // whole number through Convert.ToInt32.
            TimeSpan span = expDate - DateTime.Now;
            double daysDiff = span.TotalDays;

            DaysExpire = Convert.ToInt32(daysDiff).ToString();

            // Intervals are in days, largest first. The list is null when the setting is absent,
            // which leads to the 'not defined' branch below.
            List<int> intervals = GetIntervals();
          
            if (intervals != null && daysDiff >= 0)
            {
                // The last interval that fired. Its presence decides between stepping on from it
                // and choosing a first interval from scratch.
                var cacheVal = warrantyRegistryAgent.GetRegistryValue(Constants.WarrantyLastDisplayInterval);
                if (!string.IsNullOrEmpty(cacheVal))
                {
                    // Example with intervals [90,60,30]: a cached 90 gives nextVal 60 and
                    // nextIndexForCurrentVal 30. A cached 30 gives nextVal 0, the default, so
                    // nothing fires. A cached value that is not in the list makes NextOf return
                    // the first element.
                    var nextVal = intervals.NextOf(Convert.ToInt32(cacheVal));
                    var nextIndexForCurrentVal = intervals.NextOf(nextVal);
                    if (nextVal != 0)
                    {
                        // Skips intervals the remaining days have already passed. With a cached 90
                        // and 20 days left, 30 is below 60 and 20 is below 30, so nextVal becomes
                        // 30 and its follower becomes 0.
                        while (nextIndexForCurrentVal != 0 && nextIndexForCurrentVal < nextVal && daysDiff < nextIndexForCurrentVal)
                        {
                            nextVal = nextIndexForCurrentVal;
                            nextIndexForCurrentVal = intervals.NextOf(nextVal);
                        }
                        // Fires only when the days lie between the chosen interval and the one
                        // after it, with a missing follower counting as 0. In the example above,
                        // 20 lies in [0,30], so interval 30 fires and is stored.
                        if (daysDiff <= nextVal && daysDiff >= nextIndexForCurrentVal)
                        {
                            doesWarrantyExpiresSoon = true;
                            UpdateRegistry(nextVal);
                            UpdateLastDisplayDate();
                        }
                        else
                        {
                            _infoStack.Append(string.Format("DoesWarrantyExpiresSoon() If block: days: {0}, current: {1}, next: {2}", daysDiff, nextVal, nextIndexForCurrentVal));
                        }
                    }
                }
                else
                {
                    // With no cached interval, current moves down to each interval that the
                    // rounded days still fit under.
                    int current = intervals.FirstOrDefault();
                    int next = 0;
                    int cachedVal = Convert.ToInt32(daysDiff);
                    // Runs once per element. Example with [90,60,30] and 45 days: current moves
                    // from 90 to 60, and 45 is above 30, so current stays 60 with next 30. Since
                    // 45 lies in [30,60], interval 60 fires.
                    foreach (var item in intervals)
                    {                        
                        next = intervals.NextOf(current);
                        if (cachedVal <= next)
                            current = next;                           
                    }

                    // The fired interval is stored as the last one shown, so the next call takes
                    // the cached branch and steps on from it.
                    if (daysDiff <= current && daysDiff >= next)
                    {
                        doesWarrantyExpiresSoon = true;
                        UpdateRegistry(current);
                        UpdateLastDisplayDate();
                    }
                    else
                    {
                        _infoStack.Append(string.Format("DoesWarrantyExpiresSoon() Else block: days: {0}, current: {1}, next: {2}", daysDiff, current, next));
                    }
                }
            }
            else
            {
                // Reached when the date has passed or no intervals are configured; the past-date
                // message is chosen when both are true.
                if(daysDiff < 0)
                {
                    Logger.Log(Logger.Level.Information, "Warranty Information: WarrantyExpirationDate is already passed");
                    _infoStack.Append("WarrantyExpirationDate is already passed");
                }                    
                else
                {
                    Logger.Log(Logger.Level.Information, "Warranty Information: Warranty Notification Interval is not defined");
                    _infoStack.Append("Warranty Notification Interval is not defined");
                }    
            }
            return doesWarrantyExpiresSoon;
        }

        /// <summary>
        /// Increments DisplayCount in the Registry
        /// </summary>
        public void IncrementDisplayCount()
        {
            // A missing or unreadable count starts from 0, because GetDisplayCount returns 0 on
            // failure.
            int displayCount = GetDisplayCount(Constants.DisplayCount);
            displayCount++;
            try
            {
                // A failed write is only logged, and the caller is not told.
                warrantyRegistryAgent.SetRegistryValues(Constants.DisplayCount, displayCount.ToString());
                Logger.Log(Logger.Level.Information, "Warranty Information: Set DispalyCount to " + displayCount.ToString());
                _infoStack.Append("Warranty Information: Set DispalyCount to " + displayCount.ToString());
            }
            catch (Exception exe)
            {
                Logger.Log(Logger.Level.Error, "Warranty Information: Exception caught while Incrementing DispalyCount, error message: " + exe.Message);
                _infoStack.Append(string.Format("Exception caught while Incrementing DispalyCount, error message: {0}", exe.Message));
            }
        }

        /// <summary>
        /// Gets DisplayCount.
        /// </summary>
        /// <returns></returns>
        public int GetDisplayCount(string notificationId)
        {
            int displayCount = 0;
            try
            {
                // Convert.ToInt32 gives 0 for a null string and throws on an empty or non-numeric
                // one, which the catch also turns into 0.
                displayCount = Convert.ToInt32(warrantyRegistryAgent.GetRegistryValue(notificationId));
            }
            catch (Exception exe)
            {
                Logger.Log(Logger.Level.Error, "Warranty Information : Exception caught while getting DisplayCount read time, error message: " + exe.Message);
                _infoStack.Append(string.Format("Exception caught while getting DisplayCount read time, error message: {0}", exe.Message));
            }
            return displayCount;
        }

        /// <summary>
        /// Updates Last Display Date in Registry
        /// </summary>
        private void UpdateLastDisplayDate()
        {
            // Formatted with Constants.WarrantyDateFormat in the current culture; the log line
            // appears only when the write reports success.
            DateTime currDate = DateTime.Now;
            if (warrantyRegistryAgent.SetRegistryValues(Constants.WarrantyLastDisplayDate, currDate.ToString(Constants.WarrantyDateFormat)))
            {
                Logger.Log(Logger.Level.Information, string.Format("Warranty Information: WarrantyLastDisplay date {0} is set in the Registry", currDate.ToString(Constants.WarrantyDateFormat)));
                _infoStack.Append( string.Format("WarrantyLastDisplay date {0} is set in the Registry", currDate.ToString(Constants.WarrantyDateFormat)));
            }
        }

        /// <summary>
        /// Updates Registry for next Notification
        /// </summary>
        /// <param name="current"></param>
        private void UpdateRegistry(int current)
        {
            // This is the value that DoesWarrantyExpiresSoon reads back as the last interval that
            // fired.
            if (warrantyRegistryAgent.SetRegistryValues(Constants.WarrantyLastDisplayInterval, current.ToString()))
            {
                Logger.Log(Logger.Level.Information, string.Format("Warranty Information: Warranty Notification Interval {0} is set in the Registry", current));
                _infoStack.Append( string.Format("Notification Interval {0} is set in the Registry", current));
            }
        }

        /// <summary>
        /// Gets interval from AddinEnvironment.CloudSettings.
        /// </summary>
        /// <returns></returns>
        private List<int> GetIntervals()
        {
            // Expects a comma-separated list of whole numbers such as '30,60,90'; a non-numeric
            // entry makes int.Parse throw out of this method.
            string IntervalsList = AddinSettingsAgent.GetSettings(Constants.WarrantyIntervalsKey);
            if (string.IsNullOrEmpty(IntervalsList))
            {
                return null;
            }
            var l = IntervalsList.Split(',').Select(int.Parse).ToList();
            // Sorting and then reversing puts the largest first, so '30,90,60' becomes [90,60,30],
            // the order the interval search depends on.
            l.Sort();
            l.Reverse();
            return l;
        }

        /// <summary>
        /// Gets the Warranty Expiration Date from the Registry
        /// </summary>
        /// <returns></returns>
        private DateTime? GetWarrantyExpiraitonDateFromCache()
        {
            // The stored text must parse with the invariant-culture DateTime.Parse below, which
            // throws rather than returning null on bad text. This matches the invariant-culture
            // write in SetWarrantyExpirationDateCache.
            var regVal = warrantyRegistryAgent.GetRegistryValue(Constants.WarrantyExpirationDate);
            if (!string.IsNullOrEmpty(regVal))
            {
                DateTime exp = DateTime.Parse(regVal, System.Globalization.CultureInfo.InvariantCulture);
                return exp;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the Warranty Expiration Date set Registry
        /// </summary>
        /// <returns></returns>
        internal bool SetWarrantyExpirationDateCache(DateTime expirationDate)
        {
            // Returns the registry agent's success flag, which ReadWarrantyFromMachineConfig uses
            // only to decide whether to log.
            var result = warrantyRegistryAgent.SetRegistryValues(Constants.WarrantyExpirationDate, expirationDate.ToString(Constants.WarrantyDateFormat, System.Globalization.CultureInfo.InvariantCulture));
            return result;
        }

        /// <summary>
        /// Sets the given isWarrantyExtended flag value in Registry
        /// </summary>
        /// <param name="isWarrantyExtended"></param>
        /// <returns></returns>
        internal bool SetExtendedWarrantyFlag(string isWarrantyExtended)
        {
            // IsExtendedWarrantySet reads the flag back as set only for the exact string 'true'.
            var result = warrantyRegistryAgent.SetRegistryValues(Constants.isWarrantyExtended, isWarrantyExtended);
            return result;
        }

        /// <summary>
        /// Checks the Extended Warranty Flag value in the Registry
        /// </summary>
        /// <returns></returns>
        internal bool IsExtendedWarrantySet()
        {
            var regVal = warrantyRegistryAgent.GetRegistryValue(Constants.isWarrantyExtended);
            // The comparison is case-sensitive; any other value, or no value, means not extended.
            if (!string.IsNullOrEmpty(regVal) && ("true" == regVal))
                return true;
            else
                return false;
        }


        /// <summary>
        /// Gets basic warranty status of a machine/system corresponding to the serial number passed as argument.
       /// </summary>
        /// <param name="serialNumber">Serial number of the system</param>
        /// <returns>Basic warranty status of a system corresponding to the serial number passed as input</returns>
        internal async Task<BasicSystemWarrantyStatus> GetWarrantyInformationAsync(string serialNumber)
        {
            BasicSystemWarrantyStatus warranty = null;
            NotificationSettingsAgent notificationSettings = new NotificationSettingsAgent();
            try
            {
                // starting api call query to get warranty details
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Runs after TLS 1.2 has been forced for all ServicePointManager connections in
                // the process.
                warranty = await warrantyAgent.GetBasicWarrantyStatusAsync(serialNumber);
                //Set the WarrantyCheckNotSupported where eServices.dll returns null for warranty related to machine and the machine does not have warranty
                if (warranty == null)
                {
                    // This flag makes WarrantyCheckSupported return false on later runs.
                    warrantyRegistryAgent.SetRegistryValues(Constants.WarrantyCheckNotSupported, "true");
                    Logger.Log(Logger.Level.Information, "Warranty Information check is not supported.");
                }
            }
            catch (WebException wex)
            {
                // Only an HTTP 404 response marks the check as not supported. Other web errors and
                // all other exceptions are logged and leave warranty null.
                if (wex.Response != null)
                {
                    HttpWebResponse response = wex.Response as HttpWebResponse;
                    if (response != null && response.StatusCode == HttpStatusCode.NotFound)
                    {
                        warrantyRegistryAgent.SetRegistryValues(Constants.WarrantyCheckNotSupported, "true");
                        Logger.Log(Logger.Level.Information, "Warranty Information check is not supported. Error Message: " + wex.Message);
                    }
                    else Logger.Log(Logger.Level.Error, "GetWarrantyInformationAsync WebException: " + wex.Message);
                }
                else
                {
                    Logger.Log(Logger.Level.Error, "GetWarrantyInformationAsync WebException: " + wex.Message);
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "GetWarrantyInformationAsync exception: " + e.Message);
            }

            // Null on every failure path, which ReadWarrantyFromMachineConfig treats as no
            // warranty status.
            return warranty;
        }

        /// <summary>
        ///  Checks if the warranty policy is not set in the policy registry key
        /// </summary>
        /// <returns>bool value</returns>
        internal bool ShouldRun()
        {
            bool shouldRun = false;
            // Without the app local state folder, the result stays false.
            if (Directory.Exists(Constants.AppLocalState))
            {
                WarrantyRegistryAgent agent = new WarrantyRegistryAgent();
                IContainer policyRegistry = agent.GetADRegistry();
                // A missing policy container, or one with no values, means no policy is set, so
                // the feature runs.
                if (policyRegistry != null)
                {
                    IEnumerable<IContainerValue> registryValues = policyRegistry.GetValues(false);
                    if (registryValues == null || registryValues.Count() == 0)
                    {
                        shouldRun = true;
                    }
                    else if (registryValues != null && registryValues.Any())
                    {
                        // A value named Constants.WarrantyFeatureId anywhere in the container
                        // blocks the run; if only other values are present, shouldRun ends true.
                        foreach (IContainerValue registrykey in registryValues)
                        {
                            bool isWarrantyPolicySet = false;
                            if (registrykey.GetName() == Constants.WarrantyFeatureId)
                            {
                                isWarrantyPolicySet = true;
                                Logger.Log(Logger.Level.Information, "Warranty Notification: Warranty Policy has been set for this machine");
                                _infoStack.Append("Warranty Notification: Warranty Policy has been set for this machine");
                            }
                            shouldRun = !isWarrantyPolicySet;
                            if (isWarrantyPolicySet)
                                break;
                        }
                    }

                }
                else
                {
                    shouldRun = true;
                }
            }
            else
            {
                Logger.Log(Logger.Level.Information, "Warranty Notification : LocalState folder is not found, i.e., Companion is not installed");
                _infoStack.Append("LocalState folder is not found, i.e., Companion is not installed");
            }
            return shouldRun;
        }

        /// <summary>
        /// Continue notification in  Machine where warranty check is supported
        /// </summary>
        /// <returns>bool value </returns>
        internal bool WarrantyCheckSupported()
        {
            bool result = true;
            string warrantyCheckNotSupported = warrantyRegistryAgent.GetRegistryValue(Constants.WarrantyCheckNotSupported);
            // Only the exact string 'true' disables the check; a missing flag means the check is
            // supported.
            if (!string.IsNullOrEmpty(warrantyCheckNotSupported) && warrantyCheckNotSupported == "true")
            {
                result = false;
                Logger.Log(Logger.Level.Information, "Warranty Check is not supported for this machine.");
            }
            return result;
        }
    }
}
