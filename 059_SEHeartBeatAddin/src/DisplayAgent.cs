/*
 * Collects display and Wi-Fi feature states for a heartbeat map. Most states come from local RPC
 * contracts, and Wi-Fi toast click counts come from the registry. GetFeatureMap creates one
 * dictionary and passes it through five feature queries and then the registry read, in that order.
 * Each method writes a key only when it finds a value it can report. Every RPC query follows the
 * same pattern: send a request, stop on a nonzero error code or an empty payload, parse the
 * payload, and map numeric or text states to labels. Exceptions thrown inside each method's try
 * block are logged there, so a failing feature does not stop the later ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using Newtonsoft.Json.Linq;
using GarneVel;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;

using Microsoft.Win32;

namespace SEHeartBeatAddin
{
    public class DisplayAgent
    {
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE. It ends in a backslash, so a date string can be
        /// appended directly to name a per-day subkey.
        /// </summary>
        public static readonly string _wifiToastInfoPath = @"SOFTWARE\Evritra\VantageService\AddinData\SmartWirelessAddin\SmartWireless\";
        /// <summary>
        /// Names of the four counter values read from that per-day subkey. Each counter is reported
        /// only when it is present and its text is not "0".
        /// </summary>
        public static readonly string _user_cnt_toast = "toast_cnt";
        public static readonly string _user_cnt_switch = "switch_cnt";
        public static readonly string _user_cnt_close = "cancel_cnt";
        public static readonly string _user_cnt_hidefortoday = "hidefortoday_cnt";

        /// <summary>
        /// Holds the single instance that GetInstance hands out; it stays null until the first call
        /// creates it.
        /// </summary>
        public static DisplayAgent _instance = null;
        /// <summary>
        /// Lock object for GetInstance, so two threads calling it at the same moment still get the
        /// same instance.
        /// </summary>
        private static readonly Object _obj = new Object();

        public static DisplayAgent GetInstance()
        {
            lock (_obj)
            {
                if (_instance == null)
                {
                    _instance = new DisplayAgent();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the local date one day before today as a four-digit year, two-digit month and
        /// two-digit day joined by hyphens. The result names the registry subkey whose counts
        /// GetUserClick_WifiSwitch reads.
        /// </summary>
        public static String GetYesterdayDateString()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            return yesterday.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Uses a new map on every call. Each method writes its own distinct keys, so no call
        /// overwrites another's entries. The logged time is ElapsedMilliseconds integer-divided by
        /// 1000, which gives whole seconds rounded down.
        /// </summary>
        public Dictionary<string, string> GetFeatureMap()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            Dictionary<string, string> map = new Dictionary<string, string>();

            GetFeatureState_OverClock_SuperResolution(ref map);
            GetFeatureState_WifiRecovery(ref map);
            GetFeatureState_WifiSwitch(ref map);
            GetFeatureState_GlareReduction(ref map);
            GetFeatureState_AdaptiveRefreshRate(ref map);

            GetUserClick_WifiSwitch(ref map);

            stopWatch.Stop();
            Logger.Info(string.Format("---> Display Cost Time: {0}", (stopWatch.ElapsedMilliseconds / 1000)));
            return map;
        }
        /// <summary>
        /// One ability request answers two features. Fields F1003 and F2001 are read from the same
        /// payload object and use the same codes: 0 means no ability, 1 is Off, 2 is On, and 3 is
        /// logged but not reported.
        /// </summary>
        public void GetFeatureState_OverClock_SuperResolution(ref Dictionary<string, string> map)
        {
            Logger.Info("=====> Start OverClock and SuperResolution");
            RpcClient _client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            //get ability
            Request request = new Request { Contract = "Vantage.SmartEnginePerformance", Command = "GetAbility" };
            try
            {
                String responseString = _client.MakeRequest(request.ToJson());
                Logger.Info("OverClock and SuperResolution Response: " + responseString);
                JObject stateJs = JObject.Parse(responseString);
                int errorCode = stateJs["errorcode"].ToObject<int>();
                
                // A nonzero error code returns before either feature is checked, so neither key is
                // written.
                if (errorCode != 0)
                {
                    Logger.Info("OC SR GetAbility ErrorCode is " + errorCode + ", return"); return;
                }
                String payload = stateJs["payload"].ToString();
                if (String.IsNullOrEmpty(payload))
                {
                    Logger.Info("OverClock and SuperResolution Payload is NULL, return");
                    return;
                }

                //Handle Ability, OverClock
                JObject payloadJs = JObject.Parse(payload);
                // If F1003 is missing or not numeric, the exception also skips the F2001 check,
                // because both share this try block.
                int state_oc = payloadJs["F1003"].ToObject<int>();
                if (state_oc == 0)
                {
                    Logger.Info("No OverClock Ability");
                }
                else if (state_oc == 1)
                {
                    // Off and On are written under this key only for codes 1 and 2; for every
                    // other code the key stays absent.
                    map["Features.HardwareSettings.Power.GPUOC"] = "Off";
                    Logger.Info("OverClock State is OFF");
                }
                else if (state_oc == 2)
                {
                    map["Features.HardwareSettings.Power.GPUOC"] = "On";
                    Logger.Info("OverClock State is ON");
                }
                else if (state_oc == 3)
                {
                    Logger.Info("Current OC return 3, no effect, so do not report");
                }
                else
                {
                    Logger.Info("OverClock State Error!, not in range");
                }


                //Handle Ability, SuperResolution
                int state_sr = payloadJs["F2001"].ToObject<int>();
                Logger.Info(string.Format("state_SuperResolution: {0}",state_sr));
                if (state_sr == 0)
                {
                    Logger.Info("No SuperResolution Ability");
                }
                else if (state_sr == 1)
                {
                    map["Features.HardwareSettings.Display.SuperResolution"] = "Off";
                    Logger.Info("SuperResolution State OFF");
                }
                else if (state_sr == 2)
                {
                    map["Features.HardwareSettings.Display.SuperResolution"] = "On";
                    Logger.Info("SuperResolution State ON");
                }
                else if (state_sr == 3)
                {
                    Logger.Info("Current SR return 3, no effect, so do not report");
                }
                else
                {
                    Logger.Info("SuperResolution State Error! Not in Range");
                }

            }
            catch (FormatException e)
            {
                Logger.Info("Warning!!!, FormatMessage: " + e.Message);
                return;
            }
            catch
            {
                Logger.Info("Warning!!!");
                return;
            }
        }
        /// <summary>
        /// Maps the status text to the automatic-recovery key: "open" becomes On and "close"
        /// becomes Off.
        /// </summary>
        public void GetFeatureState_WifiRecovery(ref Dictionary<string, string> map)
        {
            Logger.Info("=====> Start WiFiRecovery");
            RpcClient _client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            //get ability
            Request request = new Request { Contract = "Vantage.SmartWireless", Command = "Get-RecoveryStatus" };
            // Exceptions from the RPC call or JSON parsing are caught here, so the later features
            // in GetFeatureMap still run.
            try
            {
                String responseString = _client.MakeRequest(request.ToJson());
                Logger.Info("WiFi Recovery Response: " + responseString);
                JObject stateJs = JObject.Parse(responseString);
                int errorCode = stateJs["errorcode"].ToObject<int>();
                
                if (errorCode != 0)
                {
                    Logger.Info("WR GetAbility ErrorCode is " + errorCode + ", return"); return;
                }
                String payload = stateJs["payload"].ToString();
                if (String.IsNullOrEmpty(payload))
                {
                    Logger.Info("WiFiRecovery Payload is NULL, return");
                    return;
                }

                //Handle Ability state
                JObject payloadJs = JObject.Parse(payload);
                // A missing status key makes ToString throw, and the bare catch handles it.
                String status = payloadJs["status"].ToString();
                // The comparison is exact and case-sensitive, so "Open" or any other text is only
                // logged and the key stays unset.
                if (status == "open")
                {
                    map["Features.Utilities.Network.Wifi.WifiAutoRecovery"] = "On";
                    Logger.Info("WiFiRecovery state: ON");
                }
                else if (status == "close")
                {
                    map["Features.Utilities.Network.Wifi.WifiAutoRecovery"] = "Off";
                    Logger.Info("WiFiRecovery state: OFF");
                }
                else
                {
                    Logger.Info("WiFiRecovery Error!, not in range");
                }
                

            }
            catch (FormatException e)
            {
                Logger.Info("Warning!!!, Message: " + e.Message);
                return;
            }
            catch
            {
                Logger.Info("Warning!!!");
                return;
            }
        }
        /// <summary>
        /// Uses the same request and parsing steps as the recovery method, but sends the
        /// switch-status command and writes the smart-selection key.
        /// </summary>
        public void GetFeatureState_WifiSwitch(ref Dictionary<string, string> map)
        {
            Logger.Info("=====> Start WiFiSwitch");
            RpcClient _client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            //get ability
            Request request = new Request { Contract = "Vantage.SmartWireless", Command = "Get-SwitchStatus" };
            try
            {
                String responseString = _client.MakeRequest(request.ToJson());
                Logger.Info("WiFi Switch Response: " + responseString);
                JObject stateJs = JObject.Parse(responseString);
                int errorCode = stateJs["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    Logger.Info("WR GetAbility ErrorCode is " + errorCode + ", return"); return;
                }
                String payload = stateJs["payload"].ToString();
                if (String.IsNullOrEmpty(payload))
                {
                    Logger.Info("WiFiRecovery Payload is NULL, return");
                    return;
                }

                //Handle Ability state
                JObject payloadJs = JObject.Parse(payload);
                String status = payloadJs["status"].ToString();
                // "open" becomes On and "close" becomes Off; any other text, compared
                // case-sensitively, is only logged.
                if (status == "open")
                {
                    map["Features.Utilities.Network.Wifi.WifiSmartSelection"] = "On";
                    Logger.Info("WiFiSwitch state: ON");
                }
                else if (status == "close")
                {
                    map["Features.Utilities.Network.Wifi.WifiSmartSelection"] = "Off";
                    Logger.Info("WiFiSwitch state: OFF");
                }
                else
                {
                    Logger.Info("WiFiSwitch Error!, not in range");
                }



            }
            catch (FormatException e)
            {
                Logger.Info("Warning!!!, Message: " + e.Message);
                return;
            }
            catch
            {
                Logger.Info("Warning!!!");
                return;
            }
        }
        /// <summary>
        /// Reads glare reduction from the camera ability payload. The state code sits one level
        /// deeper, inside the payload's item field.
        /// </summary>
        public void GetFeatureState_GlareReduction(ref Dictionary<string, string> map)
        {
            Logger.Info("=====> Start GlareReduction");
            RpcClient _client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            //get ability
            Request request = new Request { Contract = "Vantage.SmartEngineCamera", Command = "GetCameraAbility" };
            try
            {
                String responseString = _client.MakeRequest(request.ToJson());
                Logger.Info("Glare Reduction Response: " + responseString);
                JObject stateJs = JObject.Parse(responseString);
                int errorCode = stateJs["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    Logger.Info("GR GetAbility ErrorCode is " + errorCode + ", return"); return;
                }

                String payload = stateJs["payload"].ToString();
                if (String.IsNullOrEmpty(payload))
                {
                    Logger.Info("Glare Reduction PayLoad is NULL, return");
                    return;
                }

                //Handle Ability state
                JObject payloadJs = JObject.Parse(payload);
                // The text of item is parsed again as its own JSON object, so item can arrive
                // either as a nested object or as a string holding JSON. F20061 is then read from
                // that object.
                String ability = payloadJs["item"].ToString();
                int state_gr = JObject.Parse(ability)["F20061"].ToObject<int>();

                // 0 means no ability, 1 is Off and 2 is On; any other code is only logged, and the
                // key stays unset.
                if (state_gr == 0)
                {
                    Logger.Info("No Glare Reduction Ability");
                }
                else if (state_gr == 1)
                {
                    map["Features.HardwareSettings.Display.GlareReduction"] = "Off";
                    Logger.Info("Glare Reduction state: OFF");
                }
                else if(state_gr == 2)
                {
                    map["Features.HardwareSettings.Display.GlareReduction"] = "On";
                    Logger.Info("Glare Reduction state: ON");
                }
                else
                {
                    Logger.Info("Glare Reduction state Error! Not in range");
                }

            }
            catch (FormatException e)
            {
                Logger.Info("Warning!!! Message: " + e.Message);
                return;
            }
            catch
            {
                Logger.Info("Warning!!!");
                return;
            }
        }
        /// <summary>
        /// Checks the ability first and reads the refresh-rate state only when an ability is
        /// reported.
        /// </summary>
        public void GetFeatureState_AdaptiveRefreshRate(ref Dictionary<string, string> map)
        {
            Logger.Info("=====> Start: Adaptive Refresh");
            RpcClient _client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            //get ability
            Request request = new Request { Contract = "Vantage.SmartEngineAdaptiveRefreshRate", Command = "GetAbility" };

            try
            {
                String responseString = _client.MakeRequest(request.ToJson());
                Logger.Info("Adaptive Refresh Response: " + responseString);
                JObject stateJs = JObject.Parse(responseString);
                int errorCode = stateJs["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    Logger.Info("ARR GetAbility ErrorCode is " + errorCode + ", return"); return;
                }
                String payload = stateJs["payload"].ToString();
                if (String.IsNullOrEmpty(payload))
                {
                    Logger.Info("Adaptive Refresh Payload is NULL, return");
                    return;
                }

                //Handle Ability state
                JObject payloadJs = JObject.Parse(payload);
                int ability_ARR = payloadJs["ability"].ToObject<int>();
                // Only 0 stops here. Any other ability value, not just 1, goes on to read the
                // state.
                if (ability_ARR == 0)//No ARR
                {
                    Logger.Info("No Adaptive Refresh Ability");
                    return;
                }
                Logger.Info(string.Format(" ARR ability: {0}", ability_ARR));
                //Handle state
                String items = payloadJs["items"].ToString();

                int state_ARR = JObject.Parse(items)["F2004"].ToObject<int>();
                Logger.Info(string.Format(" ARR state: {0}", state_ARR));
                // Codes 2, 3 and 4 map to Low, Auto and High. Code 1 or any other value is only
                // logged, and the key stays unset.
                if (state_ARR == 2)
                {
                    map["Features.HardwareSettings.Display.AdaptiveRefreshRate"] = "Low";
                    Logger.Info("Adaptive Refresh State: Low");
                }
                else if (state_ARR == 3)
                {
                    map["Features.HardwareSettings.Display.AdaptiveRefreshRate"] = "Auto";
                    Logger.Info("Adaptive Refresh State: Auto");
                }
                else if (state_ARR == 4)
                {
                    map["Features.HardwareSettings.Display.AdaptiveRefreshRate"] = "High";
                    Logger.Info("Adaptive Refresh State: High");
                }
                else
                {
                    Logger.Info("Adaptive Refresh State Error!: Not in Range");
                }
            }
            catch (FormatException e)
            {
                Logger.Info("Warning!!!, Message: " + e.Message);
                return;
            }
            catch
            {
                Logger.Info("Warning!!!");
                return;
            }
        }

        /// <summary>
        /// Reads yesterday's Wi-Fi toast counters from the registry and copies the non-zero ones
        /// into the map as text. If yesterday's subkey does not exist, nothing is added.
        /// </summary>
        public void GetUserClick_WifiSwitch(ref Dictionary<string, string> map)
        {
            RegistryKey key = null;
            // Appending the date builds one subkey per day, and only the previous day's counts are
            // read here.
            string wifiSwitchRegPath = _wifiToastInfoPath + GetYesterdayDateString();
            Logger.Info("wifiSwitchRegPath: " + wifiSwitchRegPath);
            try
            {
                // OpenSubKey opens the key read-only and returns null when the subkey is absent;
                // the next check handles that case.
                key = Registry.LocalMachine.OpenSubKey(wifiSwitchRegPath);
                if (key == null)
                {
                    Logger.Info("wifiSwitchRegPath not exist, return"); return;
                }

                // GetValue returns null for a missing value, so each counter is handled on its
                // own, and a missing counter does not affect the others.
                object userCnt_toast = key.GetValue(_user_cnt_toast);
                object userCnt_switch = key.GetValue(_user_cnt_switch);
                object userCnt_close = key.GetValue(_user_cnt_close);
                object userCnt_hidefortoday = key.GetValue(_user_cnt_hidefortoday);


                if (userCnt_toast != null)
                {
                    // ToString turns a stored DWORD of 5 into "5", which becomes the map value; a
                    // stored 0 becomes "0" and is filtered out below.
                    String num_toast = userCnt_toast.ToString();
                    Logger.Info("num_ToastPopup: " + num_toast);
                    if (num_toast != "0")
                    {
                        map["Features.Utilities.Network.Wifi.WifiSmartSelectionPoptime"] = num_toast;
                    }
                }

                if (userCnt_switch != null)
                {
                    String num_switch = userCnt_switch.ToString();
                    Logger.Info("num_Switch: " + num_switch);

                    if (num_switch != "0")
                    {
                        map["Features.Utilities.Network.Wifi.WifiSmartSelectionSwitchbutton"] = num_switch;
                    }
                }

                if (userCnt_close != null)
                {
                    String num_close = userCnt_close.ToString();
                    Logger.Info("num_Close: " + num_close);
                    if (num_close != "0")
                    {
                        map["Features.Utilities.Network.Wifi.WifiSmartSelectionClosebutton"] = num_close;
                    }
                }

                if (userCnt_hidefortoday != null)
                {
                    String num_hideForToday = userCnt_hidefortoday.ToString();
                    Logger.Info("num_NotToday: " + num_hideForToday);
                    if (num_hideForToday != "0")
                    {
                        map["Features.Utilities.Network.Wifi.WifiSmartSelectionNottodaybutton"] = num_hideForToday;
                    }
                }
                return;

            }
            catch (UnauthorizedAccessException e)
            {
                Logger.Error("Access denied: " + e.Message); return;
            }
            catch
            {
                Logger.Error("Error! GetUserClick_WifiSwitch fail!"); return;
            }
            finally
            {
                if (key != null)
                {
                    key.Dispose();
                }
            }

            
        }
    }
}
