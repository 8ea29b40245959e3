/*
 * Shared checks used before showing toasts: whether certain packages are installed, whether a
 * device-filter hypothesis enables a feature, and whether the quiet period reported over RPC has
 * ended. The install checks combine InstallationChecker package lookups with 32-bit HKLM uninstall
 * keys. IsVantageFirst combines both install results with the region code to decide which one
 * takes precedence. The quiet-time and hypothesis checks send JSON requests through RpcClient to
 * one endpoint id and parse the Response payload. IsQuietTimeFinished stores a finished quiet
 * period as a DWORD in the caller's registry key, so the RPC is asked only until it first reports
 * the period as finished.
 */
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Evritra.VantageService.Utilities.StringUtil;
using Microsoft.Win32;
using SmartInteractAddin.ContractHandlers.EyeCareMode.Utils;
using SmartInteractAddin.PayloadTypes.Toast;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SmartInteractAddin.Toast
{
    public class CommonToastFunc
    {
        // message
        const string BaiyingAppPfn = "E046963F.EvritraBaiYing_k1h2ywk1493x8";
        /// <summary>
        /// The same family name with the "!App" suffix; both spellings are checked.
        /// </summary>
        const string BaiyingAppPfn2 = "E046963F.EvritraBaiYing_k1h2ywk1493x8!App";

        /// <summary>
        /// Uninstall key paths looked up under HKLM in the 32-bit registry view; if any one of them
        /// exists, the app counts as installed.
        /// </summary>
        const string BaiyingRegDaas = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB001}_is1";
        const string BaiyingRegMobile = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB002}_is1";
        const string BaiyingRegPreload = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_is1";
        const string BaiyingRegOfficial = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB5A9}_is1";
        /// <summary>
        /// Check weather vantage or vantage beta installed
        /// </summary>
        /// <returns></returns>
        public static bool IsVantageInstalled()
        {
            // True if either the VantageFamilyName or the VantageBetaFamilyName package is
            // present. Exceptions from InstallationChecker are not caught here, so they reach
            // IsVantageFirst's caller.
            return InstallationChecker.IsPackageInstalled(InstallationChecker.VantageFamilyName)
                   || InstallationChecker.IsPackageInstalled(InstallationChecker.VantageBetaFamilyName);
        }

        /// <summary>
        /// Check weather baiying or baiying beta installed
        /// </summary>
        /// <returns></returns>
        public static bool IsBaiyingInstalled()
        {
            try
            {
                // The lookups short-circuit, so the first hit skips the rest, and any exception
                // from them yields false.
                var isInstalled = InstallationChecker.IsPackageInstalled(BaiyingAppPfn)
                   || InstallationChecker.IsPackageInstalled(BaiyingAppPfn2)
                   || IsExistedUninstallRegKey(BaiyingRegDaas)
                   || IsExistedUninstallRegKey(BaiyingRegMobile)
                   || IsExistedUninstallRegKey(BaiyingRegPreload)
                   || IsExistedUninstallRegKey(BaiyingRegOfficial);
                Logger.Info($"Baiying app isInstalled: {isInstalled}");
                return isInstalled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 是否可以显示合规toast
        /// 规则：vantage存在的判断结果取决于是否在ROW
        /// 规则：如果vantage不存在，只要百应存在就显示合规toast
        /// </summary>
        /// <returns>是否可以显示合规toast</returns>
        public static bool IsVantageFirst()
        {
            bool isVantageInstalled = CommonToastFunc.IsVantageInstalled();
            bool isBaiyingInstalled = CommonToastFunc.IsBaiyingInstalled();
            // regionCode is null when every region lookup fails. null != "cn", so an unknown
            // region counts as RoW.
            string regionCode = GetRegionCode()?.ToLower();
            bool isRoW = regionCode != "cn";
            // Outcomes: with both installed the result equals isRoW; with only isBaiyingInstalled
            // it is false; in every other case it stays true.
            bool isVantageFirst = true;

            if (isVantageInstalled && isBaiyingInstalled)
            {
                isVantageFirst = isRoW ? true : false;
            }
            else if (!isVantageInstalled && isBaiyingInstalled)
            {
                isVantageFirst = false;
            }
            Logger.Info($"VantageInstalled ={isVantageInstalled}, BaiyingInstalled ={isBaiyingInstalled}, isRoW ={isRoW}, isVanFirst={isVantageFirst}");
            return isVantageFirst;
        }

        /// <summary>
        /// If Vantage is in quiet time. Eg: Vantage is starting at this time
        /// </summary>
        /// <returns></returns>
        public static bool IsNewWindowsQuietTime()
        {
            bool bIsVantageQuietTime = false;

            try
            {
                // Uses the same endpoint id as IsHypothesisSupportFeature and asks contract
                // VantageService.OOBE to compute the quiet period.
                var rpc = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var request = new Request();
                request.Contract = "VantageService.OOBE";
                request.Command = "Calc-QuietPeriod";
                request.Payload = null; // set Payload null directly for resolving "isquietperiod is false" issue
                var message = request.ToJson();
                // Any failure in the call or in parsing lands in the catch below and is treated as
                // not quiet.
                var result = rpc.MakeRequest(message, null, null);
                Response resPonse = Response.FromJson(result);
                /// Example
                //{
                //    "ErrorCode": 0,
                //    "ErrorDesc": "Success",
                //    "Payload": "{\"IsQuietPeriod\":false}"
                //}

                if (resPonse.ErrorCode != 0)
                {
                    // A nonzero ErrorCode is turned into an exception, so it also ends in the
                    // catch and gives false.
                    throw new Exception($"ErrCode: {resPonse.ErrorCode}, ErrDesc: {resPonse.ErrorDesc}");
                }

                // Payload is itself a JSON string, so it is parsed a second time into
                // QuietPeriodResponse.
                QuietPeriodResponse quietPeriodResponse = QuietPeriodResponse.FromJson(resPonse.Payload);
                bIsVantageQuietTime = quietPeriodResponse.IsQuietPeriod;
                /// Example
                //{"IsQuietPeriod":false}
            }
            catch (Exception)
            {
                // 代表情景：VAN升级的时候，旧版本的VAN里没有注册Calc-QuietPeriod命令，不认识这个命令，请求直接失败
                bIsVantageQuietTime = false;
                return bIsVantageQuietTime;
            }

            return bIsVantageQuietTime;
        }

        /// <summary>
        /// Filter the functionality with device filter in hypothesis
        /// </summary>
        /// <param name="featurePayload">
        /// $"{{\"var\":\"HypothesisGroups.CameraCoverToastMessage\"}}"
        /// </param>
        /// <returns></returns>
        public static bool IsHypothesisSupportFeature(string featurePayload)
        {
            bool isSupported = false;
            try
            {
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                // Sends featurePayload to the device filter's calc command; the response Payload
                // is expected to hold a Result object.
                var request = new Request() { Contract = "Utilities.DeviceFilter", Command = "calc", Payload = featurePayload };
                string response = rpcClient.MakeRequest(request.ToJson(), null, null);
                Logger.Info("IsHypothesisSupport response = " + response);
                // Each layer is null-checked, so a missing response, payload or Result leaves
                // isSupported false.
                if (response != null)
                {
                    string payload = Response.FromJson(response)?.Payload;
                    if (payload != null)
                    {
                        object result = DeviceFilterResponse.FromJson(payload)?.Result;
                        if (result != null)
                        {
                            // Result is compared as text, so a boolean true (which prints as
                            // "True") and the string "TRUE" both give true, while a value such as
                            // 1 gives false.
                            isSupported = string.Equals(result.ToString(), "true", StringComparison.InvariantCultureIgnoreCase);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at Info level and the answer is false.
                Logger.Info("IsHypothesisSupport Exception: " + ex.ToString());
                return false;
            }
            return isSupported;
        }

        /// <summary>
        /// The Vantage process may be quiet time at OOBE. Done or skip. We check QuietTimeFinished in every request.
        /// It means that if we check if the process is in the period, we can ignore the FIRST event after the quiet time.
        /// We ignore the first callback event of driver in order to avoid popping up two toasts.
        /// </summary>
        /// <param name="featureRegKey">Feature reg path</param>
        /// <returns></returns>
        public static bool IsQuietTimeFinished(string featureRegKey)
        {
            // Defaults to true: on an OS that does not count as new, on any exception, or when 1
            // is already stored, the quiet time counts as finished.
            bool isFinished = true;
            try
            {
                // When IsNewWindowsOS returns false the check is skipped and the registry is never
                // touched.
                if (!IsNewWindowsOS())
                {
                    return true;
                }

                var localHive = Registry.CurrentUser;
                // The key is opened writable, or created if missing, because the result may be
                // written back to it.
                var key = localHive.OpenSubKey(featureRegKey, true) ?? localHive.CreateSubKey(featureRegKey);
                if (key != null)
                {
                    object quietTimeFinished = key.GetValue(Constants.QuietTimeFinished);
                    // A missing value is read as 0 (not finished). Once 1 is stored, later calls
                    // return true without any RPC.
                    int nValue = Convert.ToInt32(quietTimeFinished ?? "0");
                    if (nValue == 0)
                    {
                        // Example: while the RPC reports quiet, 0 is stored and false is returned,
                        // and the next call asks again. When it reports not quiet, or the RPC
                        // fails, 1 is stored and every later call for this key returns true.
                        isFinished = !IsNewWindowsQuietTime();
                        key.SetValue(Constants.QuietTimeFinished, isFinished ? 1 : 0, RegistryValueKind.DWord);
                    }

                    key.Close();
                    localHive.Close();
                }
            }
            catch (Exception)
            {
                // Any registry or OS-check failure counts as finished, so the caller goes ahead.
                return true;
            }
            return isFinished;
        }

        /// <summary>
        /// Null-safe, case-insensitive equality; two nulls compare equal.
        /// </summary>
        public static bool IsEquals(string a, string b)
        {
            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Substring test that ignores case; a null or blank value on either side gives false.
        /// Example: IsContains("action=dismiss", "Dismiss") is true.
        /// </summary>
        public static bool IsContains(string a, string b)
        {
            if (!string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b))
            {
                string strA = a.ToLower();
                string strB = b.ToLower();
                return strA.Contains(strB);
            }

            return false;
        }

        private static bool IsNewWindowsOS()
        {
            // Without OS information the device counts as not new, and IsQuietTimeFinished then
            // returns true.
            var dev = Device.Os;
            if (dev == null) return false;

            var osSku = dev.OsSku != null ? dev.OsSku : "";
            // "WIN11" anywhere in the SKU, in any case, is enough; otherwise the build number
            // decides.
            bool isWindows11 = osSku.Contains("WIN11", StringComparison.InvariantCultureIgnoreCase);
            if (isWindows11)
            {
                return true;
            }
            else // OSSku may be empty in QA, so that we try to get OSSKU next step.
            {
                var osVersion = dev.OsFullVersion;
                return IsNewOsByVersionNumber(osVersion);
            }
        }

        /// <summary>
        /// Takes the third dot-separated part, divides it by 10 until it is at most 100, and treats
        /// the result as new when it is 21 or more. Example: "10.0.22000.1" goes 22000 → 2200 → 220
        /// → 22, so it is new; "10.0.19045" goes 19045 → 1904 → 190 → 19, so it is not new.
        /// </summary>
        private static bool IsNewOsByVersionNumber(string strOsVersion)
        {
            bool bNewOs = false;
            // Final number version (neuration: it's increasing every moment)
            if (string.IsNullOrWhiteSpace(strOsVersion))
            {
                return false;
            }

            char[] chSplit = new char[] { '.' };
            string[] strSplitOsVerison = strOsVersion.Split(chSplit);
            // A version with fewer than three parts, such as "10.0", leaves bNewOs false.
            if (strSplitOsVerison.Length >= 3)
            {
                // A non-numeric third part makes Convert.ToInt64 throw here; IsQuietTimeFinished
                // catches that and returns true.
                long lVersion = Convert.ToInt64(strSplitOsVerison[2]);
                while (lVersion > 100)
                {
                    lVersion = lVersion / 10;
                }

                bNewOs = lVersion >= 21;
            }

            Logger.Info($"Device OsVersion = [{strOsVersion}], NewOs = [{bNewOs}]");
            return bNewOs;
        }

        private static bool IsExistedUninstallRegKey(string strUninstallRegKey)
        {
            bool isTrue = false;

            try
            {
                if (string.IsNullOrWhiteSpace(strUninstallRegKey))
                {
                    return isTrue;
                }

                // HKLM is opened through the 32-bit view, so on 64-bit Windows the lookups go to
                // the WOW6432Node side of the registry.
                using (var uninstallKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (var key = uninstallKey.OpenSubKey(strUninstallRegKey))
                    {
                        if (key != null)
                        {
                            isTrue = true;
                            key.Close();
                        }
                    }

                    uninstallKey.Close();
                }
            }
            catch (Exception)
            {

            }
            // Any failure, such as access being denied, reads as not installed.
            return isTrue;
        }

        private static string GetRegionCode()
        {
            string geoID = string.Empty;
            try
            {
                // Fallback chain: Device.Os.CurrentGeo first, then the user's home geographic
                // region, then a region matched by English name among the installed specific
                // cultures.
                geoID = Device.Os.CurrentGeo;
                if (string.IsNullOrWhiteSpace(geoID))
                {
                    geoID = Windows.System.UserProfile.GlobalizationPreferences.HomeGeographicRegion;
                }

                if (string.IsNullOrWhiteSpace(geoID))
                {
                    System.Collections.Generic.IEnumerable<System.Globalization.RegionInfo> isoCountries = from x in CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                                                                                                           select new RegionInfo(x.Name);
                    string currentRegion = RegionInfo.CurrentRegion.EnglishName;
                    // Takes the first region whose English name contains the current region's
                    // English name. If none matches, isoCountry is null, the next line throws, and
                    // geoID keeps its earlier blank value.
                    RegionInfo isoCountry = isoCountries.FirstOrDefault((RegionInfo region) => region.EnglishName.Contains(currentRegion));
                    geoID = isoCountry.TwoLetterISORegionName;
                }
            }
            catch (Exception)
            {
            }

            // Returns the chain's result, which may be empty or null; IsVantageFirst lower-cases
            // it and compares it with "cn".
            return geoID;
        }
    }
}
