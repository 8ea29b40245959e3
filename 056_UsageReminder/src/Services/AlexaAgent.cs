/*
 * Decides whether the reminder toast may be shown on this machine and, if it may, builds it and
 * records the display in the registry. The public checks share instance state and must run in
 * order. CheckFamilyName loads the targeted systems from the JSON manifest setting and keeps those
 * whose family name matches the machine. CheckCountryAndLanguage removes entries from that same
 * list, CheckDrivers stores the first remaining system whose drivers qualify in _targetSystemInfo,
 * and CheckBios compares the machine BIOS against that system. CheckPolicy and CheckFrequency
 * stand alone; CheckFrequency reads the toast count and last date that GetNotifications writes.
 */
using Evritra.Modern.Utilities.Services.Wrappers.Settings;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using UsageReminder.Model;
using UsageReminder.Utilities;

namespace UsageReminder.Services
{
    /// <summary>
    /// One instance carries state from check to check, so all the checks for one run must be made
    /// on the same AlexaAgent.
    /// </summary>
    public class AlexaAgent
    {
        /// <summary>
        /// Cache of the drivers reported by WMI. The first CheckDrivers call that finds it empty
        /// fills it, and later calls reuse it.
        /// </summary>
        private List<DeviceDriver> lstInstalledDeviceDriver;
        /// <summary>
        /// Manifest systems still in the running. CheckFamilyName replaces the list,
        /// CheckCountryAndLanguage narrows it in place, and CheckDrivers reads it.
        /// </summary>
        private List<SystemInfo> _lstTargetedSystems;
        /// <summary>
        /// Set only by CheckDrivers, to the first system whose drivers qualify. CheckBios returns
        /// false while it is null.
        /// </summary>
        private SystemInfo _targetSystemInfo;
        private readonly InformationStack _infoStack;
        /// <summary>
        /// Reads and writes the toast count and the last-toast date that CheckFrequency and
        /// GetNotifications share.
        /// </summary>
        private readonly AlexaRegistryAgent alexaRegistryAgent;

        /// <summary>
        /// Chooses how CheckBios reads a BIOS string. ThinkpadX1 uses a three-character prefix and
        /// the two digits at index 5; IdeapadYogaC930 uses a four-character prefix and the two
        /// digits at index 4.
        /// </summary>
        private enum BIOSType { None = 0, ThinkpadX1 = 1, IdeapadYogaC930 = 2 };

        /// <summary>
        /// This property represents System Info
        /// for which PluginManifest file is constructed
        /// </summary>
        private SystemInfo _localMachineInfo = new SystemInfo();
        private int SupportMachineIndex = -1;
        /// <summary>
        /// Normalized family name from the last CheckFamilyName call. CheckCountryAndLanguage also
        /// uses it in its log text.
        /// </summary>
        private string MachineName = string.Empty;
        /// <summary>
        /// Constructor
        /// </summary>
        public AlexaAgent(InformationStack infostack)
        {
            alexaRegistryAgent = new AlexaRegistryAgent();
            _infoStack = infostack;
        }

        #region Pre Check Helpers

        /// <summary>
        /// This method is used to check the policy
        /// </summary>
        /// <returns></returns>
        public bool CheckPolicy()
        {
            /**
             * Policies On: Not Supproted
             * Policies Off: Supported
             */
            bool isSupported = false;
            try
            {
                RegistryAgent registryAgent = new RegistryAgent();
                IContainer registry = registryAgent.GetADRegistry();
                // A missing policy key, or a key with no values, lets the check pass. Any value
                // present blocks it, and a failure to read the registry blocks it too.
                if (registry != null)
                {
                    var containerValues = registry.GetValues(false);
                    if (containerValues == null || containerValues.Count() == 0)
                    {
                        isSupported = true;
                    }
                }
                else
                {
                    isSupported = true;
                }
            }
            catch(Exception ex)
            {
                isSupported = false;
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"AlexaAgent: CheckPolicy is failed for {ex.Message}");
                _infoStack.Append($"AlexaAgent: CheckPolicy failed for {ex.Message}");
            }

            return isSupported;
        }

        /// <summary>
        /// This method is used to check the message frequency months
        /// </summary>
        /// <returns></returns>
        public bool CheckFrequency()
        {
            /**
             * This method is used to get the message 
             * frequency settings from Manifest file
             */
            bool isSupported = true;
            try
            {
                /**
                 * //Message is tried to toast
                    It will check Alexa_totalNoOfTimesMessageDisplayedCountInBackup(say 5) from Registry 
                    and fetch frequency (say 3), and check both
                    If total displayed counter(5) is high for the message frequency(3) - It will skip
                    Else - It will toast the message.
                 */
                string frequency = AddinSettingsAgent.GetSettings(Constants.AlexaMessageFrequency);
                // An empty frequency setting blocks the toast outright. A non-numeric one throws
                // into the inner catch and also blocks it.
                if (!string.IsNullOrEmpty(frequency))
                {
                    try
                    {
                        // The frequency setting caps the total number of toasts. With a cap of 3,
                        // a stored count of 2 passes, while a count of 3 or 5 blocks. When no
                        // count is stored, the result stays true.
                        int noOfDaysToSkipMessage = int.Parse(frequency);
                        string totalMessagesToastedCountStr = alexaRegistryAgent.GetRegistryValue(Constants.AlexaRegistryKey);
                        if (!string.IsNullOrEmpty(totalMessagesToastedCountStr))
                        {
                            int totalMessagesToastedCount = int.Parse(totalMessagesToastedCountStr);
                            if (totalMessagesToastedCount < noOfDaysToSkipMessage)
                            {
                                isSupported = true;
                            }
                            else
                            {
                                isSupported = false;
                                LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"Alexa Notification: The Alexa message cannot be toasted becuase the message frequency {frequency} has already been reached");
                                _infoStack.Append($"The Alexa message cannot be toasted becuase the message frequency {frequency} has already been reached");
                            }
                        }

                        // The gap check runs even when the count check has already failed, but it
                        // can only set the result to false. With no stored last-toast date it is
                        // skipped.
                        string DateStr = alexaRegistryAgent.GetRegistryValue(Constants.AlexaLastToastedDate);
                        if (!string.IsNullOrEmpty(DateStr))
                        {
                            // DateTime.Parse uses the current culture, the same culture
                            // GetNotifications uses when it writes the date with
                            // DateTime.Now.ToString().
                            DateTime lastMessageToastedDate = DateTime.Parse(DateStr);
                            DateTime CurrentDate = DateTime.Now;
                            string days = AddinSettingsAgent.GetSettings(Constants.AlexaToastMessageGapInDays);
                            int configuredDays = 0;
                            if (!string.IsNullOrEmpty(days) && int.TryParse(days, out configuredDays))
                            {
                                // TimeSpan.Days counts whole days only. A toast shown 6 days 23
                                // hours ago, with a 7-day gap, gives 6, so the toast is blocked.
                                if ((CurrentDate - lastMessageToastedDate).Days < configuredDays)
                                {
                                    isSupported = false;
                                    LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"Alexa Notification: Alexa Toast cannot be shown becuase the gap between subsequent messages is not met the configured value ({configuredDays}). The last message shown date is {lastMessageToastedDate.ToString()}");
                                    _infoStack.Append($"Alexa Toast cannot be shown becuase the gap between subsequent messages is not met the configured value ({configuredDays}). The last message shown date is {lastMessageToastedDate.ToString()}");
                                }
                            }
                            else
                            {
                                // Once a last date exists, a missing or non-numeric gap setting
                                // blocks the toast rather than skipping the gap check.
                                isSupported = false;
                                LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"Alexa Notification: The Settings Key {Constants.AlexaToastMessageGapInDays} is not configured properly in Manifest file");
                                _infoStack.Append($"The Settings Key {Constants.AlexaToastMessageGapInDays} is not configured properly in Manifest file");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        isSupported = false;
                        LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"Alexa Notification: Error parsing message frequency {frequency}, exception message:" + ex.Message);
                        _infoStack.Append($"Error parsing message frequency {frequency}");
                    }
                }
                else
                {
                    isSupported = false;
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"Alexa Notification: The message frequency is defined as null or empty, therefore the message is not toasted");
                    _infoStack.Append($"The message frequency is defined as null or empty, therefore the message is not toasted");
                }
            }
            catch (Exception ex)
            {
                isSupported = false;
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"Alexa Notification: CheckFrequency Failed for {ex.Message}");
                _infoStack.Append($"CheckFrequency failed for {ex.Message}");
            }

            return isSupported;
        }

        /// <summary>
        /// This method is used to check whether currently machine matches 
        /// with the familyname mentioned in the PluginManifest.xml file
        /// </summary>
        /// <returns></returns>
        public bool CheckFamilyName(string familyName = "")
        {
            // A non-empty familyName is used in place of the family the machine reports.
            bool isSupported = false;
            try
            {
                // Getting machine Family Name
                if (string.IsNullOrEmpty(familyName))
                {
                    string mfgName = MachineInfoChecker.Family;
                    if (!string.IsNullOrEmpty(mfgName))
                    {
                        // Lowercasing and then removing everything except a-z and 0-9 turns
                        // "ThinkPad X1" into "thinkpadx1". The manifest side is normalized the
                        // same way below.
                        string testString = Regex.Replace(mfgName.ToLowerInvariant(), "[^a-z0-9]", "", RegexOptions.IgnoreCase); // Regex to remove non alphanumeric values
                        MachineName = testString;
                    }
                    else
                    {
                        // This branch runs only when familyName is empty, so MachineName ends up
                        // empty. That empty value then matches no manifest entry.
                        MachineName = Regex.Replace(familyName.Replace(" ", "").ToLowerInvariant(), "[^a-z0-9]", "", RegexOptions.IgnoreCase); // Regex to remove non alphanumeric values
                    }
                }
                else
                {
                    MachineName = Regex.Replace(familyName.Replace(" ", "").ToLowerInvariant(), "[^a-z0-9]", "", RegexOptions.IgnoreCase); // Regex to remove non alphanumeric values

                }

                LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: CheckFamilyName MachineName = {MachineName}");
                _infoStack.Append($"AlexaAgent: CheckFamilyName MachineName = {MachineName}");
                // Each call reads and deserializes the manifest setting again.
                SystemCollection targetSytemCollection = ReadTargetSytemsFromManifest();

                // When the manifest can't be read, _lstTargetedSystems keeps whatever an earlier
                // call left in it, and the result is false.
                if (targetSytemCollection != null)
                {
                    // Matching is a substring test after both sides are lowercased and stripped to
                    // a-z and 0-9. A manifest "ThinkPad X1 Carbon" matches the machine family
                    // "ThinkPad X1". An empty MachineName matches no system.
                    _lstTargetedSystems = targetSytemCollection.Systems
                        .Where(x => !string.IsNullOrEmpty(MachineName) && Regex.Replace(x.FamilyName.Replace(" ", "").ToLowerInvariant(), "[^a-z0-9]", "", RegexOptions.IgnoreCase)
                        .Contains(MachineName)).ToList();

                    // The list is replaced, not merged, on each call, and any match makes the
                    // check pass. A manifest system whose FamilyName is null makes the filter
                    // throw, and the catch then returns false.
                    if (_lstTargetedSystems != null && _lstTargetedSystems.Count() > 0)
                    {
                        isSupported = true;
                    }
                }
            }
            catch (Exception ex)
            {
                isSupported = false;
                LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: CheckFamilyName Failed for {ex.Message}");
                _infoStack.Append($"AlexaAgent: CheckFamilyName Failed for {ex.Message}");
            }

            return isSupported;
        }

        /// <summary>
        /// This method is used to check the Country and Language of the machine 
        /// with the country list and languages mentioned under System element
        /// </summary>
        /// <returns></returns>
        public bool CheckCountryAndLanguage(string country="", string language="")
        {
            // Must follow CheckFamilyName. It works on the systems that call kept and removes the
            // failing ones from that shared list.
            bool isSupported = false;
            try
            {
                if (this._lstTargetedSystems != null && this._lstTargetedSystems.Count > 0)
                {
                    // Checking whether Languages matches
                    string machineLocale = MachineInfoChecker.Locale;
                    // Without a machine locale, no system is removed, but the result stays false.
                    if (!string.IsNullOrEmpty(machineLocale))
                    {
                        string machineLocaleLanguage = machineLocale.ToLowerInvariant();
                        if (!string.IsNullOrEmpty(language))
                        {
                            // A supplied language replaces the machine locale as given. The
                            // comparison below ignores case, so the value does not need
                            // lowercasing.
                            machineLocaleLanguage = language;
                        }
                        // Walking from the end lets RemoveAt drop the current entry without
                        // shifting entries that have not been visited yet.
                        for (int machineCount = this._lstTargetedSystems.Count - 1; machineCount >= 0; machineCount--)
                        {
                            SystemInfo systemInfo = this._lstTargetedSystems[machineCount];

                            // Language entries are trimmed, so "en-us, fr-fr" stores "fr-fr".
                            // Countries are trimmed below.
                            List<string> supportedLanguages = systemInfo?.Languages?.Split(',').Select(x => x.Trim()).ToList();
                            // A null Languages string keeps the system for the country check. An
                            // empty string splits into one empty entry, which matches no locale,
                            // so that system is removed.
                            if (supportedLanguages != null && supportedLanguages.Count() > 0)
                            {
                                if (!supportedLanguages.Contains(machineLocaleLanguage, StringComparer.OrdinalIgnoreCase))
                                {
                                    LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: The locale {machineLocaleLanguage} isn't supported by machine type {systemInfo.FamilyName}");
                                    _infoStack.Append($"AlexaAgent: The locale {machineLocaleLanguage} isn't supported by machine type {systemInfo.FamilyName}");
                                    // The removal lasts for this instance: CheckDrivers and any
                                    // later call see only the systems that remain.
                                    this._lstTargetedSystems.RemoveAt(machineCount);
                                    continue;
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent:  CheckCountryAndLanguage {systemInfo.FamilyName}'s supported languages is null");
                                _infoStack.Append($"AlexaAgent:  CheckCountryAndLanguage {systemInfo.FamilyName}'s supported languages is null");
                            }
                            //Checking whether Country is matching
                            if (string.IsNullOrEmpty(country))
                            {
                                // The machine country is read only once. The parameter is
                                // overwritten, so every later system in the loop is compared
                                // against the same value.
                                country = MachineInfoChecker.CountryCode.ToLowerInvariant();

                            }


                            List<string> Countrys = systemInfo.Countrys?.Split(',').ToList();

                            Countrys = Countrys?.Select(x => x.Trim()).ToList();

                            // As with languages, a null country list keeps the system, while an
                            // empty string yields one empty entry and removes the system.
                            if (Countrys != null && Countrys.Count() > 0)
                            {
                                if (!Countrys.Contains(country, StringComparer.OrdinalIgnoreCase))
                                {
                                    LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"Alexa Notification: The country {country} is not supported by the machine type {systemInfo.FamilyName}'s country list");
                                    _infoStack.Append($"Alexa Notification: The country {country} is not supported by the machine type {systemInfo.FamilyName}'s country list");
                                    this._lstTargetedSystems.RemoveAt(machineCount);
                                    continue;

                                }
                            }
                            else
                            {
                                LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: The supported countries is not specified in the manifest");
                                _infoStack.Append($"AlexaAgent: The supported countries is not specified in the manifest");
                            }
                        }

                        // Passes when at least one system survived both filters.
                        if (this._lstTargetedSystems.Count > 0)
                        {
                            isSupported = true;
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"AlexaAgent: CheckCountryAndLanguage GetMachineInfor failed");
                        _infoStack.Append($"AlexaAgent: CheckCountryAndLanguage GetMachineInfor failed");
                    }
                }
                else
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"AlexaAgent: The {MachineName} is not defined in the manifest");
                    _infoStack.Append($"AlexaAgent: The {MachineName} is not defined in the manifest");
                }
            }
            catch (Exception ex)
            {
                isSupported = false;
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"AlexaAgent:  CheckCountryAndLanguage failed for {ex.Message}");
                _infoStack.Append($"AlexaAgent: CheckCountryAndLanguage failed for {ex.Message}");
            }

            return isSupported;
        }

        /// <summary>
        /// This method is used to check the driver version against manifest definition
        /// </summary>
        /// <returns></returns>
        public bool CheckDrivers()
        {
            // Reads _lstTargetedSystems as the earlier checks narrowed it. If that list is null,
            // the loop throws and the catch returns false.
            bool isSupported = false;
            try
            {
                // WMI is queried only when the cache is empty, so a query that found no drivers
                // runs again on the next call.
                if (lstInstalledDeviceDriver == null || lstInstalledDeviceDriver.Count <= 0)
                {
                    lstInstalledDeviceDriver = new List<DeviceDriver>();
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_PnPSignedDriver"))
                    {
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            // Missing WMI properties become null fields. Installed drivers without
                            // a HardwareId are skipped by the lookup below.
                            lstInstalledDeviceDriver.Add(new DeviceDriver() { DeviceName = queryObj["DeviceName"]?.ToString(), Version = queryObj["DriverVersion"]?.ToString(), Manufacturer = queryObj["Manufacturer"]?.ToString(), HardwareId = queryObj["HardWareID"]?.ToString() });
                        }
                    }
                }

                if (lstInstalledDeviceDriver.Count > 0)
                {
                    foreach (SystemInfo info in this._lstTargetedSystems)
                    {
                        var targetedDrivers = (DeviceDriverCollection)null;
                        targetedDrivers = info?.Drivers;
                        // Counts the manifest drivers of this system that have at least one
                        // acceptable installed match.
                        var driverCheckCountSuccess = 0;
                        if (targetedDrivers != null && targetedDrivers.Drivers != null)
                        {
                            foreach (DeviceDriver targetedDriver in targetedDrivers.Drivers)
                            {
                                if (!string.IsNullOrEmpty(targetedDriver.HardwareId))
                                {
                                    // A manifest HardwareId may list several alternatives
                                    // separated by commas. One acceptable alternative is enough
                                    // for that driver to count.
                                    var testHardwareId = targetedDriver.HardwareId.Split(',').ToList();

                                    var isHardwareIdFound = false;
                                    foreach (var item in testHardwareId)
                                    {
                                        try
                                        {
                                            string hardwareIdWithoutStar = string.Empty;
                                            // A '*' ends the ID, and only the trimmed text before
                                            // it is kept, so PCI\VEN_1234* becomes the prefix
                                            // PCI\VEN_1234. An item that is empty or starts with
                                            // '*' leaves an empty prefix, which every non-empty
                                            // installed HardwareId contains.
                                            if (item.Contains("*"))
                                            {
                                                int separatorIndex = item.Trim().IndexOf('*');
                                                hardwareIdWithoutStar = item.Trim().Substring(0, separatorIndex);
                                            }
                                            else
                                            {
                                                hardwareIdWithoutStar = item.Trim();
                                            }

                                            // Matching is by substring. List.Find returns the
                                            // first installed driver that matches, so any later
                                            // matching drivers are never examined.
                                            DeviceDriver installedDriverInfo = lstInstalledDeviceDriver.Find(x => !string.IsNullOrEmpty(x.HardwareId) && x.HardwareId.Contains(hardwareIdWithoutStar));
                                            if (installedDriverInfo != null)
                                            {
                                                Version installedVersion = null;
                                                Version testVersion = null;
                                                var versionComparisonSuccess = false;
                                                // installedVersion holds the version from the
                                                // manifest and testVersion holds the installed
                                                // driver's version, and both must be present. A
                                                // manifest driver without a version is never counted
                                                // as found.
                                                if (!string.IsNullOrEmpty(targetedDriver.Version))
                                                {
                                                    // new Version throws on a single number such as "5"
                                                    // or on non-numeric text. The per-item catch logs
                                                    // the error and moves on to the next alternative.
                                                    installedVersion = new Version(targetedDriver.Version.Trim());
                                                    versionComparisonSuccess = true;
                                                }

                                                if (versionComparisonSuccess && !string.IsNullOrEmpty(installedDriverInfo.Version))
                                                {
                                                    testVersion = new Version(installedDriverInfo.Version);
                                                    versionComparisonSuccess = true;
                                                }
                                                else
                                                {
                                                    versionComparisonSuccess = false;
                                                }

                                                // Version compares component by component, so an
                                                // installed 10.2.15 meets a manifest 10.1.300.
                                                if (versionComparisonSuccess && null != installedVersion && null != testVersion && testVersion >= installedVersion)
                                                {
                                                    isHardwareIdFound = true;
                                                    break;
                                                }
                                                else
                                                {
                                                    if (null != installedVersion && null != testVersion)
                                                    {
                                                        LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: Installed driver with HardwareId  {installedDriverInfo.HardwareId}, Current Version {testVersion.ToString()}, Required Version {installedVersion.ToString()} is NOT supported");
                                                        _infoStack.Append($"AlexaAgent: Installed driver with HardwareId  {installedDriverInfo.HardwareId}, Current Version {testVersion.ToString()}, Required Version {installedVersion.ToString()} is NOT supported");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: Driver with HardwareId {item} not installed in the system");
                                                _infoStack.Append($"AlexaAgent: Driver with HardwareId {item} not installed in the system");
                                            }
                                        }
                                        catch (Exception checkDriversEx)
                                        {
                                            LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"AlexaAgent: Error occured while checking the driver in installed drivers collection for hardwareId {item}, error message: {checkDriversEx.Message}");
                                            _infoStack.Append($"AlexaAgent: Error occured while checking the driver in installed drivers collection for hardwareId {item}");
                                        }
                                    }

                                    if (isHardwareIdFound)
                                    {
                                        driverCheckCountSuccess++;
                                    }
                                }
                            }

                            // At least two satisfied manifest drivers are required, so a system
                            // that lists only one driver can never qualify. The first system to
                            // reach two is kept and the loop stops.
                            if (driverCheckCountSuccess >= 2)
                            {
                                _targetSystemInfo = info;
                                isSupported = true;
                                break;
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: Manifest file is not configured with Targeted Drivers!!");
                            _infoStack.Append($"AlexaAgent: Manifest file is not configured with Targeted Drivers!!");
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: CheckDrivers Installed dirvers count is 0!!");
                    _infoStack.Append($"AlexaAgent: CheckDrivers Installed dirvers count is 0!!");
                }
            }
            catch (Exception ex)
            {
                isSupported = false;
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"AlexaAgent: CheckDrivers failed for {ex.Message}!!");
                _infoStack.Append($"AlexaAgent: CheckDrivers failed for {ex.Message}!!");

            }
            return isSupported;
        }

        /// <summary>
        /// This method is used to check the Bios Number against Manifest definition
        /// We are extracting the first 3 (or 4) letters of the BIOS number
        /// and its numeric build segment, and verifying them against
        /// the corresponding Manifest settings
        /// </summary>
        /// <returns></returns>
        public bool CheckBios(string inputBiosNumber="")
        {
            bool isSupported = false;
            // Runs only after CheckDrivers has chosen a system; otherwise it returns false without
            // logging anything.
            if (this._targetSystemInfo != null)
            {
                BIOSType targetedBiosType = BIOSType.None;
                try
                {
                    //Extracting Bios Number. Example: N2IET82
                    string MachineBiosNo = MachineInfoChecker.BiosVersion;
                    // A supplied inputBiosNumber replaces the machine's BIOS version.
                    if (!string.IsNullOrEmpty(inputBiosNumber))
                    {
                        MachineBiosNo = inputBiosNumber;
                    }
                    if (!string.IsNullOrEmpty(MachineBiosNo))
                    {
                        string _biosNumberToBeCompared = string.Empty;
                        var targetBiosSegment = 0;

                        // The two characters at index 5 are tried first. "N2IET82" gives 82, so it
                        // is read as ThinkpadX1 with the prefix "N2I". Only if those characters
                        // aren't numeric is index 4 tried: "ABCD12XY" gives 12 and the prefix
                        // "ABCD". A string shorter than seven characters throws, and the catch
                        // returns false.
                        if (int.TryParse(MachineBiosNo.Trim().Substring(5, 2), out targetBiosSegment))
                        {
                            targetedBiosType = BIOSType.ThinkpadX1;
                        }
                        else if (int.TryParse(MachineBiosNo.Trim().Substring(4, 2), out targetBiosSegment))
                        {
                            targetedBiosType = BIOSType.IdeapadYogaC930;
                        }
                        else
                        {
                            LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: The system BIOS {MachineBiosNo} is not in the BIOS type list");
                            _infoStack.Append($"AlexaAgent: The system BIOS {MachineBiosNo} is not in the BIOS type list");
                            return false;
                        }

                        _biosNumberToBeCompared = targetedBiosType == BIOSType.ThinkpadX1 ? MachineBiosNo.Trim().Substring(0, 3) : MachineBiosNo.Trim().Substring(0, 4);

                        var isParseSuccess = false;
                        var sourceBiosSegment = 0;
                        if (targetedBiosType == BIOSType.ThinkpadX1)
                        {
                            // The manifest BiosNumber is read using the layout detected from the
                            // machine's BIOS, not a layout of its own.
                            isParseSuccess = int.TryParse(this._targetSystemInfo.BiosNumber.Trim().Substring(5, 2), out sourceBiosSegment);
                        }
                        else if (targetedBiosType == BIOSType.IdeapadYogaC930)
                        {
                            isParseSuccess = int.TryParse(this._targetSystemInfo.BiosNumber.Trim().Substring(4, 2), out sourceBiosSegment);
                        }

                        // The manifest BIOS must contain the machine's prefix, and the machine
                        // build number must be at least the manifest's. Machine "N2IET82" against
                        // manifest "N2IET75" passes because 82 >= 75; against "N2IET90" it fails.
                        if (this._targetSystemInfo.BiosNumber.Contains(_biosNumberToBeCompared) & isParseSuccess && targetBiosSegment >= sourceBiosSegment)
                        {
                            isSupported = true;
                        }

                    }

                    // Also reached with false when the BIOS string is empty.
                    if (!isSupported)
                    {
                        LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: The system BIOS {MachineBiosNo} is not in the targetedBIOS list specified in PluginManifest.xml file");
                        _infoStack.Append($"AlexaAgent: The system BIOS {MachineBiosNo} is not in the targetedBIOS list specified in PluginManifest.xml file");
                    }
                }
                catch (Exception biosCheckEx)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"AlexaAgent: Error while comparing the BIOS version, error message: " + biosCheckEx.Message);
                    _infoStack.Append($"AlexaAgent: Error while comparing the BIOS version");
                    isSupported = false;
                }
            }
            return isSupported;
        }

        #endregion Pre Check Helpers

        #region Notification Helpers
        /// <summary>
        /// This method is used to get the notifications list
        /// </summary>
        /// <returns>List of Alexa Notifications</returns>
        public List<UsageReminder.Model.Notification> GetNotifications()
        {
            // Returns at most one notification, and an empty list on any failure.
            List<UsageReminder.Model.Notification> Notifications = new List<UsageReminder.Model.Notification>();
            try
            {
                UsageReminder.Model.Notification notification = GetNotification();
                if (notification != null)
                {
                    // The count and date are written here, when the notification is built, and
                    // CheckFrequency reads them on later runs. If a registry write throws, the
                    // notification is not added.
                    var totalMessageToastCount = GetDisplayCount();
                    totalMessageToastCount++;
                    alexaRegistryAgent.SetRegistryValues(Constants.AlexaRegistryKey, totalMessageToastCount.ToString());
                    alexaRegistryAgent.SetRegistryValues(Constants.AlexaLastToastedDate, DateTime.Now.ToString());

                    Notifications.Add(notification);
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: Added toast message");
                    _infoStack.Append($"AlexaAgent: Added toast message");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"AlexaAgent: Error while GetNotifications, error message: {ex.Message}");
                _infoStack.Append($"AlexaAgent: Error while GetNotifications");
            }
            return Notifications;
        }

        /// <summary>
        /// This method is used to get the message
        /// </summary>
        /// <returns>Notification</returns>
        public UsageReminder.Model.Notification GetNotification()
        {
              UsageReminder.Model.Notification notification = null;
            
                string countryCode = MachineInfoChecker.CountryCode;
                string messageGUID = Constants.AlexaMessageGuid;

                // A machine whose country code is "gb" gets its own message ID, and every other
                // country gets the default. A null country code throws here, and GetNotifications
                // catches the exception.
                messageGUID = countryCode.ToLowerInvariant().Equals("gb", StringComparison.OrdinalIgnoreCase)
                    ? Constants.AlexaMessageGuid_GB
                    : Constants.AlexaMessageGuid;

                
            
            notification = new UsageReminder.Model.Notification()
            {
                Id = messageGUID
            };
            return notification;
        }

        /// <summary>
        /// This method is used to deserialize the manifest.
        /// </summary>
        /// <returns></returns>
        private SystemCollection ReadTargetSytemsFromManifest()
        {
            // Returns null when the setting is empty or the JSON can't be deserialized.
            // CheckFamilyName treats null as no match.
            SystemCollection systemCollection = null;
            try
            {
                string targetSystems = AddinSettingsAgent.GetSettings(Constants.AlexaTargetedSystems);
                if (!string.IsNullOrEmpty(targetSystems))
                {
                    systemCollection = JSONSerializer.DeSerialize<SystemCollection>(targetSystems);
                }
                else
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Information, $"AlexaAgent: Systems are not configured in Manifest file!");
                    _infoStack.Append($"AlexaAgent: Systems are not configured in Manifest file!");
                }
            }
            catch (Exception dEx)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"ReadTargetSytemsFromManifest: Error occured while deserializing targetSystemCollection, error message: {dEx.Message}");
                _infoStack.Append($"ReadTargetSytemsFromManifest: Error occured while deserializing targetSystemCollection");
            }
            return systemCollection;
        }

        /// <summary>
        /// This method is used to get the message dispaly count
        /// </summary>
        /// <returns>Message Dispaly Count</returns>
        public int GetDisplayCount()
        {
            int displayCount = 0;
            try
            {
                string toastCountStr = alexaRegistryAgent.GetRegistryValue(Constants.AlexaRegistryKey);

                if (!string.IsNullOrEmpty(toastCountStr))
                {
                    // Convert.ToInt32 throws on non-numeric text, and the catch lets the count
                    // read as 0; a missing value also gives 0. GetNotifications then stores 1 in
                    // place of the unreadable value.
                    displayCount = Convert.ToInt32(toastCountStr);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"Warranty Information : Exception caught while getting DisplayCount read time, error message: {ex.Message}");
                _infoStack.Append($"Exception caught while getting DisplayCount read time");
            }
            return displayCount;
        }
        #endregion Notification Helpers
    }

    #region Supporting Classes
    /// <summary>
    /// Data contract for one driver entry in the manifest. The Name values are the JSON keys and
    /// must match the manifest's spelling exactly. The same type also holds the drivers read from
    /// WMI.
    /// </summary>
    [DataContract]
    public class DeviceDriver
    {
        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "manufacturer")]
        public string Manufacturer { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "hardwareId")]
        public string HardwareId { get; set; }

        [DataMember(Name = "supportMachineList")]
        public string SupportMachineList { get; set; }
    }

    /// <summary>
    /// Maps a JSON object whose "drivers" key holds the array of driver entries.
    /// </summary>
    [DataContract(Name = "driverCollection")]
    public class DeviceDriverCollection
    {
        [DataMember(Name = "drivers")]
        public DeviceDriver[] Drivers { get; set; }
    }

    /// <summary>
    /// One targeted system from the manifest JSON. Countrys is a comma-separated list, compared
    /// without regard to case after trimming.
    /// </summary>
    [DataContract]
    public class SystemInfo
    {
        [DataMember(Name = "FamilyName")]
        public string FamilyName { get; set; }

        [DataMember(Name = "BiosNumber")]
        public string BiosNumber { get; set; }

        /// <summary>
        /// Read from the key "Driver", which holds an object wrapping the driver array rather than
        /// the array itself.
        /// </summary>
        [DataMember(Name = "Driver")]
        public DeviceDriverCollection Drivers { get; set; }

        [DataMember(Name = "supportCountrys")]
        public string Countrys { get; set; }

        /// <summary>
        /// This is a comma-separated list of locales, compared without regard to case after
        /// trimming.
        /// </summary>
        [DataMember(Name = "supportLauguages")]
        public string Languages { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so the data contract serializer neither reads nor writes
        /// it.
        /// </summary>
        public List<DeviceDriver> MachineRelativeDrivers { get; set; }
    }

    /// <summary>
    /// Root object of the manifest setting: a "Systems" array of SystemInfo entries.
    /// </summary>
    [DataContract(Name = "SystemCollection")]
    public class SystemCollection
    {
        [DataMember(Name = "Systems")]
        public SystemInfo[] Systems { get; set; }

    }

    #endregion Supporting Classes
}
