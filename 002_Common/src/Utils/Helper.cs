/*
 * Static helpers shared by the add-in. They cover current-user SID and device-info lookups,
 * SID-to-GUID and last-transmission-date storage in the registry, and evaluation of a
 * PrivacyOption against registry values. Small extensions group records, chunk sequences, tag
 * events and convert JSON. Registry access goes through a passed helper, except LoadUidTable,
 * which creates its own. Failures mostly become null or default values, often with a log entry,
 * while GetStoredDateByKey throws on a null helper.
 */
using System.Collections.Generic;
using System.Security.Principal;
using Common.Model.Sql;

namespace Common.Utils
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using Common.Model;
    using Common.Model.AddinManifest.Ludp;
    using Common.Model.Device;
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.DeviceInformation;
    using Evritra.VantageService.Utilities.Impersonate;
    using Evritra.VantageService.Utilities.LogUtil;
    using Evritra.VantageService.Utilities.RegistryUtil;
    using Evritra.VantageService.Utilities.StringUtil;
    using Newtonsoft.Json;

    public static class Helper
    {
        /// <summary>
        /// Per-process counter for CreateEventTag, incremented under a named lock.
        /// </summary>
        private static long iDCounter;

        /// <summary>
        /// Returns the list for key, creating and storing an empty one first if it is absent, so
        /// callers can append directly.
        /// </summary>
        public static List<MetricDataRecord> CreateIfNoExist(
            this Dictionary<string, List<MetricDataRecord>> dic,
            string key)
        {
            if (!dic.ContainsKey(key))
            {
                dic[key] = new List<MetricDataRecord>();
            }

            return dic[key];
        }

        /// <summary>
        ///     SID Ref: https://msdn.microsoft.com/en-us/library/windows/desktop/aa379649(v=vs.85).aspx
        /// </summary>
        public static string GetLogonUserId()
        {
            using (new ImpersonateHelper())
            {
                try
                {
                    return WindowsIdentity.GetCurrent().User?.ToString();
                }
                catch(Exception e)
                {
                    LogUtil.Logger.Warn("failed to get current user " + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Any exception while reading SMBIOS or OS values is logged and makes the whole result
        /// null; the brand is lower-cased invariantly.
        /// </summary>
        public static MachineInfo GetDeviceInfo()
        {
            try
            {
                return new MachineInfo
                {
                    BiosInfo = new Biosinfo
                    {
                        Mtm = Device.Smbios.Mtm,
                        Family = Device.Smbios.Family,
                        Brand = Device.Smbios.Brand.ToString().ToLowerInvariant(),
                        SubBrand = Device.Smbios.SubBrand,
                        SerialNumber = Device.Smbios.EvritraSerialNumber
                    },
                    OSInfo = new OSInfo
                    {
                        Locale = Device.Os.CurrentLocale,
                        Geo = Device.Os.CurrentGeo,
                        Name = Device.Os.OsName,
                        Version = Device.Os.OsFullVersion
                    },
                    DeviceId = Device.Smbios.EvritraDeviceId
                };
            }
            catch
            {
                LogUtil.Logger.Error("Failed to get device info");
            }

            return null;
        }

        #region value cache

        public const string HomeKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\VantageService\VantageTelemetryAddin";
        public const string UserTableKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\VantageService\VantageTelemetryAddin\UserTable";

        public const string LastTransmissionDate = nameof(LastTransmissionDate);

        /// <summary>
        /// A null result from QueryAll becomes an empty table.
        /// </summary>
        public static Dictionary<string, string> LoadUidTable()
        {
            return new RegistryHelper().QueryAll(UserTableKey, false) ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// Writes the GUID as a string value named by the SID; returns false when no helper is
        /// passed.
        /// </summary>
        public static bool SaveUserId(RegistryHelper registryHelper, string sid, string uid)
        {
            if (registryHelper == null) return false;
            return registryHelper.WriteValue(UserTableKey,
                sid,
                uid,
                false,
                RegistryValueType.String);
        }

        #endregion

        #region base feature: PrivacyOption

        /// <summary>
        /// Returns null when the option or helper is missing or the option is invalid. It returns
        /// true or false when the registry value equals EnabledValue or DisabledValue, and null
        /// otherwise.
        /// </summary>
        public static bool? IsMetricEnabled(IRegistryQuery registryHelper, PrivacyOption option, string sid = null)
        {
            if ((option == null) || (registryHelper == null) || (!option.Valid()))
                return null;

            string container = option.Container;

            // When a SID is given, a per-user container is redirected to that user's hive, so
            // HKEY_CURRENT_USER\Software\X with SID S-1-5-21-1 becomes
            // HKEY_USERS\S-1-5-21-1\Software\X.
            if (option.Container.StartsWith("HKEY_CURRENT_USER") && (!string.IsNullOrEmpty(sid)))
            {
                container = option.Container.Replace("HKEY_CURRENT_USER", @"HKEY_USERS\" + sid);
            }

            // If the first query finds nothing, it is repeated with the third argument set to
            // true.
            string val = registryHelper.QueryValue(container, option.Item)
                         ?? registryHelper.QueryValue(container, option.Item, true);
            bool? enabled = null;
            
            // EnabledValue is tested first, so it wins if both values are equal.
            if (val == option.EnabledValue)
            {
                enabled = true;
            }
            else if (val == option.DisabledValue)
            {
                enabled = false;
            }

            return enabled;
        }

        #endregion

        #region date

        /// <summary>
        /// Throws on a null helper; a missing or unparsable value returns defaultVal.
        /// </summary>
        public static DateTime GetStoredDateByKey(IRegistryQuery registryHelper, string key, DateTime defaultVal)
        {
            if (registryHelper == null)
            {
                throw new Exception("[GetStoredDateByKey]invalid parameter");
            }

            string rawValue = registryHelper.QueryValue(HomeKey, key, false);
            try
            {
                // Parsed with the current culture, matching the culture-dependent ToString in
                // SetStoredDateByKey.
                return DateTime.Parse(rawValue);
            }
            catch
            {
            }

            return defaultVal;
        }

        public static bool SetStoredDateByKey(IRegistryQuery registryHelper, string key, DateTime date)
        {
            if (registryHelper==null)
            {
                LogUtil.Logger.Error("[SetStoredDateByKey]invalid parameter");
                return false;
            }
            // date.ToString() uses the current culture, so a value read back under another culture
            // may fail to parse and yield the default.
            return registryHelper.WriteValue(HomeKey, key, date.ToString(), false, RegistryValueType.String);
        }

        public static DateTime GetLastTransmissionDate(IRegistryQuery registryHelper)
        {
            // DateTime.MinValue is returned when no date is stored or it cannot be parsed.
            return GetStoredDateByKey(registryHelper, LastTransmissionDate, DateTime.MinValue);
        }

        public static bool SetLastTransmissionDate(IRegistryQuery registryHelper, DateTime transmissionDate)
        {
            return SetStoredDateByKey(registryHelper, LastTransmissionDate, transmissionDate);
        }

        #endregion

        #region extensions

        /// <summary>
        /// Yields lazy chunks, so five items with chunkSize 2 give 2, 2, 1, and a size of zero or
        /// less becomes 1. Each chunk is a deferred Take over chained Skips, so the source is
        /// re-enumerated from its start and must not change while chunks are consumed.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> source, int chunkSize)
        {
            if (chunkSize <= 0)
            {
                chunkSize = 1;
            }

            while (source != null && source.Any())
            {
                yield return source.Take(chunkSize);
                source = source.Skip(chunkSize);
            }
        }

        /// <summary>
        /// The target is not used. Tags take the form processId-counter, for example 4120-0 and
        /// then 4120-1, and are unique within one process run.
        /// </summary>
        public static string CreateEventTag(this object anyTarget)
        {
            lock (StringLocker.GetLockObject("CreateEventTag"))
            {
                return string.Format("{0}-{1}", Process.GetCurrentProcess().Id, iDCounter++);
            }
        }

        /// <summary>
        /// Serializes only the tag and, when requested, AutoTrimPii set to true; otherwise
        /// AutoTrimPii keeps ExtensionSetting's default.
        /// </summary>
        public static string PickExtension(this LogEventRequestEx requestEx)
        {
            var setting = new ExtensionSetting
            {
                Tag = requestEx.Tag
            };
            if (requestEx.AutoTrimPii)
            {
                setting.AutoTrimPii = true;
            }

            return setting.ToJson();
        }

        /// <summary>
        /// Null, empty or non-deserializable JSON yields default(T) instead of throwing.
        /// </summary>
        public static T To<T>(this string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return default(T);
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(extension);
            }
            catch
            {
                return default(T);
            }
        }

        #endregion
    }
}
