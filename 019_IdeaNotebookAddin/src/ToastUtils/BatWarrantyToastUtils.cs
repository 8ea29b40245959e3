/*
 * Decides whether to show a battery warranty upsell toast and records progress in a per-user
 * registry key. CheckAndPopBatWarrantyToast runs a chain of gates under one lock: a registry
 * opt-out flag, a device-filter RPC query, an ARM check, a random filter, the wait since the last
 * toast, battery health, and a web API reply about the machine's warranty. Only when every gate
 * passes is ToastHelper asked to show toast N, and on success the id and time are written back.
 * The registry values Id, LastDisplayTime and NeverCallApi carry state between runs, while SN,
 * MTM, SOH and DisableRandom act as overrides.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using IdeaNotebookAddin.PayloadTypes.Hypothesis;
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.Modern.Contracts.BatteryManagement.BatteryWarranty;
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace IdeaNotebookAddin.ToastUtils
{
    /// <summary>
    /// Stateless holder of static helpers; the only shared state is the lock object and the
    /// registry key under IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class BatWarrantyToastUtils
    {
        /// <summary>
        /// Serializes the check-and-pop sequence with the registry reset, so a reset cannot land
        /// between a passed interval check and the write of the new Id.
        /// </summary>
        private static readonly object gBatWarrantyToastLockObj = new object();
        /// <summary>
        /// Length of the toast sequence. Stored Id values 0..6 are valid, and GetNextToastId maps
        /// anything at or beyond this to 7, which no switch case accepts.
        /// </summary>
        private const int NumOfMaxCntOfBatWarrantyToast = 6;
        /// <summary>
        /// Each interval is in days and counts from the previous toast, not from the first. Toast 2
        /// therefore needs more than 14 days since toast 1, and toast 3 more than 21 days since
        /// toast 2.
        /// </summary>
        private const double IntervalBetweenToast1And2 = 14;
        private const double IntervalBetweenToast2And3 = 21;
        private const double IntervalBetweenToast3And4 = 7;
        private const double IntervalBetweenToast4And5 = 14;
        private const double IntervalBetweenToast5And6 = 21;

        /// <summary>
        /// Battery health percentage a battery must reach or exceed for the toast to qualify. It is
        /// also the fallback value when health cannot be read, so unknown health qualifies.
        /// </summary>
        private const double LifePercentQualifyThreshold = 80;

        private const string BatteryWarrantyApiHost = "https://warranty.example/api/v4/upsell/catalog/getSBTY";
        private const string ApiDateTimeFormat = "yyyy-MM-dd";
        /// <summary>
        /// Days between the server's date and the machine warranty start after which the API is
        /// switched off for good through NeverCallApi.
        /// </summary>
        private const double BatUpsellExpireConditionSinceMachineWarrantyStarts = 540;
        /// <summary>
        /// Compared with the string's Length, so it counts characters of the decoded reply.
        /// </summary>
        private const int MaxLimitOfResponse = 1048576; //1048576 bytes = 1 MB

        /// <summary>
        /// Check whether battery warranty toast should pop, if yes, pop it
        /// </summary>
        public static void CheckAndPopBatWarrantyToast()
        {
            // Every gate and the final registry update run inside this lock, so two concurrent
            // callers cannot both pass the interval check and show the same toast id.
            lock (gBatWarrantyToastLockObj)
            {
                // Any exception from a gate or the toast call is swallowed, and the registry is
                // left unchanged, so the same toast is retried on a later call.
                try
                {
                    // Check "NeverCallApi"
                    if (!RegShouldCallBatWarrantyApi())
                    {
                        return;
                    }
                    // Use hypothesis to check region
                    if (!ShouldCallApiFromRegion())
                    {
                        return;
                    }
                    if (IdeaNotebookAgent.IsARMDevice())
                    {
                        Logger.Info("ARM device, will not pop battery warranty toasts.");
                        return;
                    }


                    // Use random to decrease the API request call number
                    if (!ShouldPopByRandomFilter())
                    {
                        return;
                    }

                    // The id is computed once and passed down, so the interval check and the
                    // registry update use the same value. For example, a stored Id of 2 gives
                    // nextId 3.
                    var nextId = GetNextToastId();
                    if (!RegShouldPopBatWarrantyToast(nextId))
                    {
                        return;
                    }

                    if (!IsLifePercentQualified())
                    {
                        return;
                    }

                    if (!ShouldPopBatWarrantyToastByDB())
                    {
                        return;
                    }

                    // Pop
                    if (ToastHelper.PopBatWarrantyToast(nextId))
                    {
                        // The Id and time are recorded only when ToastHelper reports success, so a
                        // toast that fails to show does not advance the sequence.
                        RegUpdateBatWarrantyToastValues(nextId);
                    }
                }
                catch (Exception)
                {
                    Logger.Info("CheckAndPopBatWarrantyToast has an exception");
                }
            }
        }

        /// <summary>
        /// Determine whether to pop toast by querying the interval between last time to pop and current time
        /// </summary>
        /// <param name="nextId">If nextId is -1, the next toast id will be queried from registry</param>
        /// <returns></returns>
        public static bool RegShouldPopBatWarrantyToast(int nextId = -1)
        {
            // -1 is a sentinel meaning "ask the registry", which lets external callers use this
            // check without working out the id themselves.
            if (-1 == nextId)
            {
                nextId = GetNextToastId();
            }

            var regValue = RegQueryBatWarrantyToastLastTime();
            // Null only when the key could neither be opened nor created; a missing value comes
            // back as 0 instead.
            if (null == regValue)
            {
                return false;
            }

            // The stored value is a FILETIME written by ToFileTime. A stored 0 converts to the
            // FILETIME epoch, giving a very large interval, though case 1 ignores the interval
            // anyway.
            var interval = DateTime.Now.Subtract(DateTime.FromFileTime((long)regValue));
            var intervalDays = interval.TotalDays;
            Logger.Info("Days since last toast: " + intervalDays);
            switch (nextId)
            {
                // The first toast has no previous toast to wait for, so it is allowed as soon as
                // the other gates pass.
                case 1:
                    return true;
                case 2:
                {
                    var result = intervalDays > IntervalBetweenToast1And2;
                    if (!result)
                    {
                        Logger.Info("Will not pop since interval < " + IntervalBetweenToast1And2);
                    }

                    return result;
                }
                case 3:
                {
                    var result = intervalDays > IntervalBetweenToast2And3;
                    if (!result)
                    {
                        Logger.Info("Will not pop since interval < " + IntervalBetweenToast2And3);
                    }

                    return result;
                }
                case 4:
                {
                    var result = intervalDays > IntervalBetweenToast3And4;
                    if (!result)
                    {
                        Logger.Info("Will not pop since interval < " + IntervalBetweenToast3And4);
                    }

                    return result;
                }
                case 5:
                {
                    var result = intervalDays > IntervalBetweenToast4And5;
                    if (!result)
                    {
                        Logger.Info("Will not pop since interval < " + IntervalBetweenToast4And5);
                    }

                    return result;
                }
                case 6:
                {
                    var result = intervalDays > IntervalBetweenToast5And6;
                    if (!result)
                    {
                        Logger.Info("Will not pop since interval < " + IntervalBetweenToast5And6);
                    }

                    return result;
                }
                // Reached with id 7, which GetNextToastId returns once all six toasts have been
                // recorded or when the stored Id is unreadable or out of range.
                default:
                    Logger.Info("Will not pop since all toasts have been popped");
                    return false;
            }
        }

        public static int GetNextToastId()
        {
            var nextId = RegQueryBatWarrantyToastId();
            // Maps the last shown id to the next one: stored 0 (or no value) gives 1, stored 5
            // gives 6, and stored 6, a negative value or a failed read gives 7, which ends the
            // sequence.
            return nextId is null or < 0 or >= NumOfMaxCntOfBatWarrantyToast ? 7 : (int)nextId + 1;
        }

        /// <summary>
        /// Query the id of last toast
        /// </summary>
        /// <returns>id of last toast, 0 if there is no previous toast, null if query fails</returns>
        public static int? RegQueryBatWarrantyToastId()
        {
            // Key / SubKeys
            var regHkcu = Registry.CurrentUser;
            // Opening read-only and creating the key when it is missing means a first run gets an
            // empty key rather than a null. The same pattern repeats in the other readers and
            // writers.
            var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, false) ??
                         regHkcu.CreateSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST);
            if (null == regKey)
            {
                // Closing Registry.CurrentUser here and below mirrors the paired close of the
                // subkey.
                regHkcu.Close();
                return null;
            }

            // Read registry
            var value = regKey.GetValue("Id");

            // Close
            regKey.Close();
            regHkcu.Close();

            // Return
            return null != value ? Convert.ToInt32(value) : 0;
        }

        /// <summary>
        /// Query time when last toast is shown
        /// </summary>
        /// <returns>null: fails, otherwise: value</returns>
        public static long? RegQueryBatWarrantyToastLastTime()
        {
            // Key / SubKeys
            var regHkcu = Registry.CurrentUser;
            var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, false) ??
                         regHkcu.CreateSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST);
            if (null == regKey)
            {
                regHkcu.Close();
                return null;
            }

            // Read registry
            var value = regKey.GetValue("LastDisplayTime");

            // Close
            regKey.Close();
            regHkcu.Close();

            // Return
            return null != value ? Convert.ToInt64(value) : 0;
        }

        /// <summary>
        /// Store last toast id into registry
        /// </summary>
        /// <param name="id">should never be 7</param>
        /// <returns>true: succeed, false: failed</returns>
        public static bool RegSetBatWarrantyToastId(int id)
        {
            // Allows 0..6, so 0 can be written to restart the sequence, while 7 (the "finished"
            // marker from GetNextToastId) is refused with false and nothing is written.
            if (id is < 0 or > NumOfMaxCntOfBatWarrantyToast)
            {
                return false;
            }

            // Key / SubKeys
            var regHkcu = Registry.CurrentUser;
            var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, true) ??
                         regHkcu.CreateSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST);
            if (null == regKey)
            {
                regHkcu.Close();
                return false;
            }

            // Set registry
            regKey.SetValue("Id", id, RegistryValueKind.DWord);

            // Close
            regKey.Close();
            regHkcu.Close();

            // Return
            return true;
        }

        /// <summary>
        /// Store the showing time of the last toast into registry
        /// </summary>
        /// <param name="value">dateTime to write into registry</param>
        /// <returns>true: succeed, false: failed</returns>
        public static bool RegSetBatWarrantyToastLastTime(long value)
        {
            // Key / SubKeys
            var regHkcu = Registry.CurrentUser;
            var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, true) ??
                         regHkcu.CreateSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST);
            if (null == regKey)
            {
                regHkcu.Close();
                return false;
            }

            // Set registry
            regKey.SetValue("LastDisplayTime", value, RegistryValueKind.QWord);

            // Close
            regKey.Close();
            regHkcu.Close();

            // Return
            return true;
        }

        /// <summary>
        /// Update registry values after the battery warranty toast is shown
        /// </summary>
        /// <param name="nextId">If nextId is -1, the next toast id will be queried from registry</param>
        public static bool RegUpdateBatWarrantyToastValues(int nextId = -1)
        {
            if (-1 == nextId)
            {
                nextId = GetNextToastId();
            }

            // Both writes are attempted even if the first fails, so the result is true only when
            // the time and the id were both stored.
            var mIsLastDisplayTimeSet = RegSetBatWarrantyToastLastTime(DateTime.Now.ToFileTime());
            var mIsNextIdSet = RegSetBatWarrantyToastId(nextId);
            return mIsLastDisplayTimeSet && mIsNextIdSet;
        }

        /// <summary>
        /// restore registry open state
        /// </summary>
        public static void RegBatWarrantyToastRestoreDefault()
        {
            // Takes the same lock as the check-and-pop path so the values are not deleted halfway
            // through a pop.
            lock (gBatWarrantyToastLockObj)
            {
                // Key / SubKeys
                var regHkcu = Registry.CurrentUser;
                // Opened for writing without a create fallback: when the key is missing there is
                // nothing to reset and only the HKCU handle is closed.
                var regKey =
                    regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, true);


                // Set registry value
                if (null != regKey)
                {
                    // Each value is checked before DeleteValue because deleting an absent value
                    // throws. Removing Id and LastDisplayTime restarts the sequence at toast 1;
                    // NeverCallApi, SN, MTM, SOH and DisableRandom are left untouched.
                    if (null != regKey.GetValue("LastDisplayTime"))
                    {
                        regKey.DeleteValue("LastDisplayTime");
                    }

                    if (null != regKey.GetValue("Id"))
                    {
                        regKey.DeleteValue("Id");
                    }

                    regKey.Close();
                    Logger.Info("Battery warranty toast registry deleted");
                }

                regHkcu.Close();
            }
        }

        /// <summary>
        /// There has been at least one toast popped, the reg "NeverCallApi" can be set to true if the battery upsell 
        /// conditions in DB are not satisfied or service API returns wrong value
        /// </summary>
        public static bool RegSetNeverCallBatWarrantyApi(bool neverCall)
        {
            // Key / SubKeys
            var regHkcu = Registry.CurrentUser;
            var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, true) ??
                         regHkcu.CreateSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST);
            if (null == regKey)
            {
                regHkcu.Close();
                return false;
            }

            // Set registry
            regKey.SetValue("NeverCallApi", neverCall ? 1 : 0, RegistryValueKind.DWord);

            // Close
            regKey.Close();
            regHkcu.Close();

            // Return
            return true;
        }

        /// <summary>
        /// Returns true, meaning the API may be called, when the key or the NeverCallApi value is
        /// missing or when the value is 0 or negative; only a positive value stops it.
        /// </summary>
        public static bool RegShouldCallBatWarrantyApi()
        {
            // Query value
            // Key / SubKeys
            var regHkcu = Registry.CurrentUser;
            var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, false) ??
                         regHkcu.CreateSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST);
            if (null == regKey)
            {
                regHkcu.Close();
                // No "NeverCallApi"
                Logger.Info("Warranty toast registry key is null, regard \"NeverCallApi\" as False");
                // A missing key is treated the same as an unset flag, so the opt-out only takes
                // effect once a value has been written.
                return true;
            }

            // Read registry value
            var value = regKey.GetValue("NeverCallApi");

            // Close
            regKey.Close();
            regHkcu.Close();

            if (null == value)
            {
                // No "NeverCallApi"
                Logger.Info("\"NeverCallApi\" registry is null, regard as False");
                return true;
            }

            // Convert.ToInt32 also accepts string values, so a REG_SZ "1" blocks the call just as
            // a DWORD 1 does.
            var result = Convert.ToInt32(value) <= 0;
            Logger.Info("\"NeverCallApi\": " + (!result));
            if (!result)
            {
                Logger.Info("Will not call API from tag");
            }

            return result;
        }

        public static bool ShouldCallApiFromRegion()
        {
            try
            {
                // Asks a local RPC service to evaluate the device filter variable named in the
                // payload, and the reply is parsed into a DevFilterResponse.
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Request payload = new Request
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = "{\"var\": \"HypothesisGroups.SealedBatteryWarranty\"}"
                };
                Response response = Response.FromJson(rpcClient.MakeRequest(payload.ToJson(), null, null));

                // Only an explicit string result that parses to false blocks the call; a missing,
                // non-string or unparseable result lets the chain continue.
                if (SerializeUtil.Serialization<DevFilterResponse>.FromJson(response.Payload).Result is string result &&
                    bool.TryParse(result, out bool bResult) && bResult == false)
                {
                    Logger.Info("Will not call API from hypothesis");
                    return false;
                }

                Logger.Info("Should call API from hypothesis");
                return true;
            }
            catch (Exception)
            {
                Logger.Info("ShouldCallApiFromRegion has an exception");
                // A failed RPC does not block the toast; the remaining gates still decide.
                return true;
            }
        }

        /// <summary>
        /// Should pop battery warranty toast or the upsell link
        /// </summary>
        /// <returns>true：should pop, false: shouldn't pop</returns>
        public static bool ShouldPopBatWarrantyToastByDB()
        {
            // This is the only gate that calls the web API, so a null reply, an empty reply or a
            // timeout all end here with false.
            var res = GetBatteryWarrantyResponse();
            if (null == res || null == res.Data)
            {
                Logger.Info("Will not pop since eService API returned illegal response!");
                return false;
            }

            var data = res.Data;
            // The age check runs only when both dates are present; when either is missing, the
            // type and upgrade checks alone decide.
            if (!string.IsNullOrEmpty(data.ServerToday) && null != data.MachineWarranty &&
                !string.IsNullOrEmpty(data.MachineWarranty.StartDate))
            {
                try
                {
                    // Parses both dates with the "yyyy-MM-dd" short date pattern. For example, a
                    // warranty that started 541 days before the server date gives diffDays 541,
                    // which is over 540 and switches the API off.
                    var dateTimeFormatInfo = new DateTimeFormatInfo {ShortDatePattern = ApiDateTimeFormat};
                    var serverToday = Convert.ToDateTime(data.ServerToday, dateTimeFormatInfo);
                    var machineWarrantyStartDate =
                        Convert.ToDateTime(data.MachineWarranty.StartDate, dateTimeFormatInfo);
                    var diffDays = (serverToday - machineWarrantyStartDate).TotalDays;
                    Logger.Info("serverToday - machineWarrantyStartDate = " + diffDays);
                    if (diffDays > BatUpsellExpireConditionSinceMachineWarrantyStarts)
                    {
                        // This write makes the stop permanent, because RegShouldCallBatWarrantyApi
                        // will refuse every later run until the value is reset to 0.
                        RegSetNeverCallBatWarrantyApi(true);
                        Logger.Info(
                            "Will never call battery warranty web API because serverToday-machineWarrantyStartDate > " +
                            BatUpsellExpireConditionSinceMachineWarrantyStarts);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // A date that cannot be parsed is logged and ignored, so the age rule is
                    // skipped rather than blocking the toast.
                    Logger.Info("ShouldPopBatWarrantyToastByDB has an exception, " + e.Message);
                }
            }

            // Only Mobile and Desktop machine types qualify; any other value, including a missing
            // type, stops the toast.
            if (data.Type is not (MachineType.Mobile or MachineType.Desktop))
            {
                Logger.Info("API returns non-consumer machine type or null");
                return false;
            }

            // Get sbty
            if (null == data.BatteryWarranty)
            {
                Logger.Info("API returns null sbty");
                return false;
            }

            var sbty = data.BatteryWarranty;
            // A warranty block with no upgrade offers has nothing to sell, so the toast is not
            // shown.
            if (null == sbty.Upgrade || 0.Equals(sbty.Upgrade.Count))
            {
                Logger.Info("API returns null or empty upgrade, will not pop");
                return false;
            }

            Logger.Info("API return value indicates should pop warranty toast");
            return true;
        }

        /// <summary>
        /// Check whether should use random number to decrease the \
        /// calling rate of GetBatteryWarrantyResponse() API
        /// </summary>
        /// <returns>true: should use random to decrease call rate only \
        /// when ShouldPopByRandomFilter() returns true</returns>
        public static bool ShouldUseRandom()
        {
            // Random filtering is on by default; only a DisableRandom value equal to "1" turns it
            // off.
            var result = true;

            // Query value
            // Key / SubKeys
            var regHkcu = Registry.CurrentUser;
            // No create fallback here: a missing key simply leaves the default.
            var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, false);
            if (null != regKey)
            {
                // Read registry value
                var value = regKey.GetValue("DisableRandom");
                if (null != value && Convert.ToString(value).Equals("1", StringComparison.InvariantCultureIgnoreCase)
                )
                {
                    Logger.Info("API random call disabled");
                    result = false;
                }

                // Close
                regKey.Close();
            }

            regHkcu.Close();

            return result;
        }

        /// <summary>
        /// Use random number to decrease the calling rate of GetBatteryWarrantyResponse() API
        /// </summary>
        /// <returns>true: API should be called</returns>
        public static bool ShouldPopByRandomFilter()
        {
            try
            {
                // With the filter disabled, every run proceeds to the later gates.
                if (!ShouldUseRandom())
                {
                    return true;
                }

                int cryptoRandom;
                var dat = new byte[1];
                using (RandomNumberGenerator r = RandomNumberGenerator.Create())
                {
                    r.GetBytes(dat);
                }

                // One cryptographic byte reduced modulo 7 gives 0..6. Residue 6 comes from 36 of
                // the 256 byte values, so roughly 14% of runs pass.
                cryptoRandom = dat[0] % 7; // 0-6

                // Passes only when the residue is 6, the same number as the toast count; values
                // 0..5 skip this run.
                var shouldQuery = cryptoRandom >= NumOfMaxCntOfBatWarrantyToast;
                Logger.Info("Random generated: " + cryptoRandom +
                            (shouldQuery ? "(>=" + NumOfMaxCntOfBatWarrantyToast + ")" :
                                "(<" + NumOfMaxCntOfBatWarrantyToast + ")"));
                Logger.Info(shouldQuery ? "Should pop from random filter" : "Will not pop from random filter");
                return shouldQuery;
            }
            catch (Exception e)
            {
                Logger.Info("ShouldPopByRandomFilter() has an exception, " + e.Message);
                // An exception lets the run proceed, so a random generator failure does not block
                // the toast.
                return true;
            }
        }

        public static BatteryWarrantyResponse GetBatteryWarrantyResponse()
        {
            try
            {
                // Registry SN and MTM values take precedence, and SMBIOS fills whichever is still
                // empty.
                var sn = string.Empty;
                var mtm = string.Empty;
                // Read SN/MTM
                var regHkcu = Registry.CurrentUser;
                var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, false);
                if (null != regKey)
                {
                    var regSn = regKey.GetValue("SN");
                    var regMtm = regKey.GetValue("MTM");
                    if (null != regSn)
                    {
                        sn = Convert.ToString(regSn);
                        Logger.Info("Using SN from registry, value: " + sn);
                    }

                    if (null != regMtm)
                    {
                        mtm = Convert.ToString(regMtm);
                        Logger.Info("Using MTM from registry, value: " + mtm);
                    }

                    regKey.Close();
                }

                regHkcu.Close();

                // Read from SMBIOS
                ISmbInfo smbios = Device.Smbios;
                // If SMBIOS is unavailable and the registry has no values, sn and mtm stay empty
                // and are still sent.
                if (null != smbios)
                {
                    if (string.IsNullOrEmpty(sn))
                    {
                        sn = smbios.EvritraSerialNumber;
                    }

                    if (string.IsNullOrEmpty(mtm))
                    {
                        mtm = smbios.Mtm;
                    }
                }

                // The query sends a fixed soh of 100 regardless of the measured battery health,
                // which is checked separately in IsLifePercentQualified.
                var requestUrl = BatteryWarrantyApiHost + "?sn=" + sn + "&mtm=" + mtm + "&soh=100" + "&source=COMPANION";
                // Timeout is 30000 ms. SendRequest returns an empty string on any failure, so no
                // exception reaches this point from the network.
                var responseStr = SendRequest(requestUrl, Encoding.UTF8, 30000);
                // An oversized reply is dropped before it is logged or deserialized.
                if (responseStr.Length > MaxLimitOfResponse)
                {
                    Logger.Info("eService API response was discarded (length: " + responseStr.Length +
                                ") since it exceeds the limit of max length");
                    return null;
                }

                Logger.Info("response received from eService API:\n" + responseStr);

                // TypeNameHandling.None makes Json.NET ignore $type metadata, so the reply can
                // only fill a BatteryWarrantyResponse graph.
                return JsonConvert.DeserializeObject<BatteryWarrantyResponse>(responseStr, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                });
            }
            catch (Exception)
            {
                // Any failure, including a deserialization error, comes back as null, which
                // ShouldPopBatWarrantyToastByDB reads as an illegal response.
                return null;
            }
        }

        public static string SendRequest(string url, Encoding encoding, int timeout)
        {
            try
            {
                // Only absolute http and https URLs are requested; anything else returns an empty
                // string without a network call.
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
                    uri.Scheme != Uri.UriSchemeHttp &&
                    uri.Scheme != Uri.UriSchemeHttps)
                {
                    Logger.Info("Invalid URL");
                    return string.Empty; // empty string or result which contains error details
                }

                // This sets the protocol for every ServicePointManager connection in the process,
                // not just this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);
                request.Method = "GET";
                // The timeout is in milliseconds.
                request.Timeout = timeout;

                // GetResponse throws a WebException for error status codes, which the catch turns
                // into an empty string.
                using (var response = (HttpWebResponse) request.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream(), encoding))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Info("Exception occurred in SendRequest, " + e.Message);
                return string.Empty; // empty string or result which contains error details
            }
        }

        public static bool IsLifePercentQualified()
        {
            try
            {
                // -1 marks "no registry override", so the live battery value is used below.
                double soh = -1;
                var regHkcu = Registry.CurrentUser;
                var regKey = regHkcu.OpenSubKey(IdeaNotebookAgent.REGISTRY_PATH_BAT_WARRANTY_TOAST, false);
                if (null != regKey)
                {
                    var regSoh = regKey.GetValue("SOH");
                    if (null != regSoh)
                    {
                        string soh2 = Convert.ToString(regSoh);
                        // An integer override from 0 to 100 is used as-is; any other registry
                        // value becomes the 80 threshold, which qualifies.
                        soh = int.TryParse(soh2, out int soh3) && soh3 >= 0 && soh3 <= 100
                            ? soh3
                            : LifePercentQualifyThreshold;
                        Logger.Info("Using SOH from registry");
                    }

                    regKey.Close();
                }

                regHkcu.Close();

                // Battery information is still required even when SOH came from the registry; with
                // no battery in the list the check fails.
                var batteryInformationResponse = IdeaNotebookAgent.GetInstance().GetBatteryInformation();
                if (null == batteryInformationResponse || null == batteryInformationResponse.BatteryInformationList ||
                    batteryInformationResponse.BatteryInformationList.Length < 1)
                {
                    return false;
                }

                // Only the first battery in the list is checked. A missing LifePercent falls back
                // to 80, which qualifies.
                soh = soh >= 0
                    ? soh
                    : 
                    (batteryInformationResponse.BatteryInformationList[0].LifePercent.HasValue
                        ? (int) batteryInformationResponse.BatteryInformationList[0].LifePercent
                        : LifePercentQualifyThreshold);

                Logger.Info("SOH: " + soh);
                // The check passes at 80 and above: a health of 79 stops the toast, and 80 allows
                // it.
                if (soh < LifePercentQualifyThreshold)
                {
                    Logger.Info("Will not pop since SOH:" + soh + " < " + LifePercentQualifyThreshold);
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                Logger.Info("IsLifePercentQualified has an exception");
                // Unlike most of the other gates, an exception here blocks the toast.
                return false;
            }
        }
    }
}
