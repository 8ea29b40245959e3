/*
 * Exposes machine facts from one device-info record fetched over RPC, plus a user profile string
 * read from the current user's registry. InitializeMachineInfo must run first. The record lives in
 * a static field shared by all instances. Until that field is set, each record-backed property
 * logs an error and returns an empty string, None, false or DateTimeOffset.MinValue. A failed RPC
 * leaves the field null, so a later InitializeMachineInfo call tries again. The user profile does
 * not depend on the record and is read from the registry on every access.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using GarneVel;
using Evritra.VantageService.DeviceInfo.Contract;
using Evritra.VantageService.Utilities;
using TalviRio.AutoLaunch.Service;
using Evritra.VantageService.Utilities.Contract;
using Microsoft.Win32;

namespace TalviRio.AutoLaunch.Service
{
    public class MachineRelatedInfoAgent : IMachineInfoProvider
    {
        /// <summary>
        /// Guards the one-time store of machineInfo in InitializeMachineInfo.
        /// </summary>
        static readonly object Mlock = new object();
        /// <summary>
        /// Being static, it is shared by every instance for the life of the process; it stays null
        /// until InitializeMachineInfo obtains a record.
        /// </summary>
        private static MachineInfo machineInfo;
       
        private string EvritraRegistryPath = @"Software\Evritra";
        private string UserProfileRegistryKey = "UserProfile";
        /// <summary>
        /// This path is opened below under the current user hive with the default view, not under
        /// the local machine hive.
        /// </summary>
        private string VantageServicePath = @"Software\Wow6432Node\Evritra\VantageService";
        private string SegmentValueName = "Segment";

        public MachineRelatedInfoAgent()
        {
        }

        public string CountryCode
        {
            get
            {
                if (machineInfo == null)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get CountryCode value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Os.Geo;
            }
        }

        public string Locale
        {
            get
            {
                if (machineInfo == null)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get Locale value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Os.Locale;
            }
        }

        public BrandType Brand
        {
            get
            {
                if (machineInfo == null)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get Brand value failed for Machine Info has not been initialized.");
                    return BrandType.None;
                }

                BrandType brand = BrandType.None;

                // Parsing ignores case. When it fails, TryParse sets brand to the default value of
                // BrandType, and that value is returned after the error is logged.
                if (!Enum.TryParse(machineInfo.Bios.Brand, true, out brand))
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get Brand value failed for parse bios.brand failed." + machineInfo.Bios.Brand);
                }

                return brand;
            }
        }

        public string Family
        {
            get
            {
                if (machineInfo == null)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get family value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Bios.Family;
            }
        }

        public string Mtm
        {
            get
            {
                if (machineInfo == null)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get Mtm value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Bios.Mtm;
            }
        }

        public DateTimeOffset FirstRunDate
        {
            get
            {
                if (machineInfo == null)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get FirstRunDate value failed for Machine Info has not been initialized.");
                    return DateTimeOffset.MinValue;
                }

                DateTimeOffset date = DateTimeOffset.MinValue;
                // The text is parsed with the current culture. On failure, date becomes
                // default(DateTimeOffset), which equals MinValue, so a parse failure returns the
                // same value as the uninitialized case.
                if (!DateTimeOffset.TryParse(machineInfo.Os.FirstRunDate, out date))
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get FirstRunDate value failed for parse DateTimeOffset." + machineInfo.Os.FirstRunDate);
                }

                return date;
            }
        }

        public string OsVersion
        {
            get
            {
                if (machineInfo == null)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get OsVersion value failed for Machine Info has not been initialized.");
                    return string.Empty;
                }

                return machineInfo.Os.Version;
            }
        }

        public string UserProfile
        {
            get
            {
                // Nothing is cached, so every read of this property queries the registry again.
                return GetUserProfile();
            }
        }

        public bool IsGaming
        {
            get
            {
                if (machineInfo == null)
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "Get IsGaming value failed for Machine Info has not been initialized.");
                    return false;
                }

                return machineInfo.IsGaming;
            }
        }

        /// <summary>
        /// Prefers the Segment value from the service key. It falls back to UserProfile under the
        /// per-user Software key only when Segment is missing or empty. If the fallback key or
        /// value is absent, the result is null. A registry exception is logged, and value keeps
        /// whatever it held before the throw, initially an empty string.
        /// </summary>
        private string GetUserProfile()
        {
            string value = string.Empty;

            try
            {
                value = GetSegment();
                if (string.IsNullOrEmpty(value))
                {
                    using (var localRegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Default))
                    {
                        // Software\Evritra\UserProfile
                        using (var subKey = localRegKey.OpenSubKey(EvritraRegistryPath))
                        {
                            value = subKey?.GetValue(UserProfileRegistryKey)?.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "MachineRelatedInfoAgent.GetUserProfile failed for exception, error message: " + ex.Message);
            }

            return value;
        }

        /// <summary>
        /// Returns null when the key or the value is absent; exceptions are not caught here but in
        /// GetUserProfile.
        /// </summary>
        private String GetSegment()
        {
            string segmentValue;
            using (var localRegKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Default))
            {
                RegistryKey regKey = localRegKey.OpenSubKey(VantageServicePath);
                segmentValue = regKey?.GetValue(SegmentValueName)?.ToString();
                // The subkey is closed by hand because it is not in a using block; the base key is
                // disposed by the using.
                regKey?.Close();
            }
            return segmentValue;
        }

        /// <summary>
        /// Uses double-checked initialization. The RPC runs outside the lock, so concurrent callers
        /// may each fetch a record, but only the first one stored is kept. A null result stores
        /// nothing and leaves a retry for the next call. The work is synchronous, so the returned
        /// task is already completed.
        /// </summary>
        public Task InitializeMachineInfo()
        {
            if (machineInfo == null)
            {
                var info = GetMachineInfo();
                lock (Mlock)
                {
                    if (machineInfo == null)
                    {
                        machineInfo = info;
                    }
                }
            }

            return Task.CompletedTask;
        }

        private string GetMachineCurrentLanguage()
        {
            var machineLanguage = "";
            // The name is lower-cased so the cases below compare literally. For the invariant
            // culture the name is empty, and the method returns an empty string.
            var cultureName = CultureInfo.CurrentUICulture.Name.ToLowerInvariant();

            if (!string.IsNullOrWhiteSpace(cultureName))
            {
                // Chinese names map to script tags: zh-cn becomes zh-hans, while zh-tw and zh-hk
                // become zh-hant. pt-br keeps its region, and other zh- names pass through whole.
                // Every other name is cut to its language part, for example fr-ca becomes fr.
                switch (cultureName)
                {
                    case "zh-cn":
                        machineLanguage = "zh-hans";
                        break
                            ;
                    case "zh-tw":
                    case "zh-hk":
                        machineLanguage = "zh-hant";
                        break;
                    case "pt-br":
                        machineLanguage = "pt-br";
                        break;

                    default:
                        if (cultureName.StartsWith("zh-", StringComparison.OrdinalIgnoreCase))
                        {
                            machineLanguage = cultureName;
                        }
                        else
                        {
                            var cultureParts = cultureName.Split('-');
                            // Split always returns at least one element, so this takes the text
                            // before the first hyphen, or the whole name when there is no hyphen.
                            machineLanguage = cultureParts?.Length >= 1 ? cultureParts[0] ?? cultureName : cultureName;

                            // Workaround for AL is returning 'no' for Norway
                            machineLanguage = machineLanguage.Replace("no", "nb"); // Norwegian (Bokmål)
                        }

                        break;
                }
            }

            return machineLanguage;
        }

        /// <summary>
        /// Sends Get-DeviceInfo on the DeviceInfo contract through an RPC client bound to a fixed
        /// identifier, logs the raw JSON at debug level, and deserializes the response payload into
        /// MachineInfo. Any exception from the call or the parsing is logged and returns null,
        /// which InitializeMachineInfo treats as not yet initialized.
        /// </summary>
        private MachineInfo GetMachineInfo()
        {
            MachineInfo info = null;
            try
            {
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Evritra.VantageService.Utilities.Contract.Request request = new Evritra.VantageService.Utilities.Contract.Request
                {
                    Contract = "VantageService.DeviceInfo",
                    Command = "Get-DeviceInfo",
                    Payload = null
                };

                string responseJson = rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Log(LogUtil.Logger.Level.Debug, "VantageService.DeviceInfo Get-DeviceInfo response: " + responseJson);

                info = MachineInfo.FromJson(Response.FromJson(responseJson).Payload);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "VantageService.DeviceInfo Get-DeviceInfo exception: " + ex.Message);
            }

            return info;
        }
    }
}
