/*
 * Decides whether an app tied to a message is installed. It tries three checks in order and stops
 * at the first that succeeds: a UWP package lookup by package family name, a registry lookup of
 * the AUMID under HKEY_CLASSES_ROOT\AppUserModelId, and a device-filter check over strings mapped
 * to the AUMID in the "AumidToAppKeySetting" cloud setting. That mapping is read once, when the
 * lazily created singleton is first requested. A missing or failing setting leaves the mapping
 * null, which disables only the third check. Each check returns false on blank input or on an
 * exception, and it logs a warning for exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.RegistryUtil;
using Windows.Management.Deployment;
using GenericMessagingAddin.Shared;

namespace GenericMessagingAddin.Utilities
{
    public class AssociatedAppManager
    {
        private AssociatedAppManager() {
            try {
                if (AddinEnvironment.CloudSettings == null) {
                    AddinEnvironment.Setup("GenericMessagingAddin"); // for SYSTEM 
                }
                if (AddinEnvironment.CloudSettings != null) {
                    var setting = AddinEnvironment.CloudSettings["AumidToAppKeySetting"];
                    if (!string.IsNullOrWhiteSpace(setting)) {
                        // The setting is a JSON object from AUMID to a list of strings, for
                        // example {"X":["a","b"]}; it is deserialized with the default comparer,
                        // so AUMID keys match case-sensitively.
                        _associatedAppMap = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(setting);
                        LogUtil.Logger.Info("decode AumidToAppKeySetting");
                    }
                }
            }
            catch (Exception exc) {
                LogUtil.Logger.Error("Get AumidToAppKeySetting failed for exception: " + exc.Message);             
            }
        }

        /// <summary>
        /// Null until the constructor deserializes a non-blank setting, and never reassigned
        /// afterwards.
        /// </summary>
        private readonly Dictionary<string, List<string>> _associatedAppMap;

        /// <summary>
        /// Get singleton with lazy initialization
        /// </summary>
        public static AssociatedAppManager GetInstance()
        {
            return Instance.Value;
        }

        // Check whether one of associated app is installed.
        // 1. Compare UWP App PFN
        // 2. Compare UWP App Aumid with Win32 desktop app's aumid
        // 3. Win32 desktop app can save its exeutable filename in cloud settings, then check with device filter
        public bool IsAssociatedAppInstalled(string aumid, string pfn) {
            // Any single check returning true is enough, and the later checks are skipped; false
            // is logged only after all three fail.
            if (IsUwpAppInstalled(pfn)) {
                return true;
            }

            if (IsDesktopAppInstalled(aumid)) {
                return true;
            }

            if (DetectAppInstalledByDeviceFilter(aumid)) {
                return true;
            }

            LogUtil.Logger.Info("Associated app with AUMID: " + aumid + " and PFN: " + pfn + " is not installed.");
            return false;
        }

        /// <summary>
        /// Detect app installed with device filter
        /// </summary>
        private bool DetectAppInstalledByDeviceFilter(string aumid) {
            if (string.IsNullOrWhiteSpace(aumid))
            {
                return false;
            }
            var map = _associatedAppMap;
            if (map == null || map.Count == 0)
            {
                return false;
            }
            // An AUMID with no entry, or with a null or empty list, counts as not installed
            // without calling the device filter.
            if (!map.TryGetValue(aumid, out var list) || list == null || list.Count == 0)
            {
                return false;
            }

            // build JSON  array{"InstalledAppsAny":[...]}
            try
            {
                // Each listed string is quoted and comma-joined; for example, ["a","b"] becomes
                // {"InstalledAppsAny":["a","b"]}, which the device filter evaluates to a bool.
                var jsonList = string.Join(",", list.Select(s => "\"" + s + "\""));
                var json = "{\"InstalledAppsAny\":[" + jsonList + "]}";
                if (DeviceFilterHelper.CalcFilter<bool>(json))
                {
                    return true;
                }
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Warn($"Exception while checking InstalledAppsAny for aumid '{aumid}'. ErrMsg:" + exc.Message);
            }

            return false;
        }
        
        /// <summary>
        /// Check if UWP App pfn installed
        /// </summary>
        private bool IsUwpAppInstalled(string pfn) {
            if (string.IsNullOrWhiteSpace(pfn)) {
                return false;
            }

            try {
                // An empty user security id makes PackageManager search the current user's
                // packages; any package with this family name counts as installed.
                return _packageManager.FindPackagesForUser(string.Empty, pfn).Any();
            }
            catch (Exception exc) {
                LogUtil.Logger.Warn($"Exception while IsUwpAppInstalled({pfn}). ErrMsg:" + exc.Message);
            }
            return false;
        }

        /// <summary>
        /// check if desktop app mapped with aumid installed
        /// </summary>       
        private bool IsDesktopAppInstalled(string aumid) { 
            if (string.IsNullOrWhiteSpace(aumid)) { 
                return false; 
            }
              
            try { 
                // Registry subkey names are compared with the AUMID ignoring case.
                return new RegistryHelper().QuerySubKeys("HKEY_CLASSES_ROOT\\AppUserModelId", false).Any(x => 
                    x.Equals(aumid, StringComparison.InvariantCultureIgnoreCase)); 
            } 
            catch (Exception exc) { 
                LogUtil.Logger.Warn($"Exception while IsDesktopAppInstalled({aumid}). ErrMsg:" + exc.Message); 
            } 
            
            return false; 
        }

        #region Instance creation

        private static readonly Lazy<AssociatedAppManager> Instance =
            new Lazy<AssociatedAppManager>(() => new AssociatedAppManager());
        /// <summary>
        /// One PackageManager is shared by every call and instance.
        /// </summary>
        private static readonly PackageManager _packageManager = new PackageManager();

        #endregion
    }
}
