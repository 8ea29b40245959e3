/*
 * Collects display settings (colour mode and adaptive dimming) into a feature-key dictionary
 * through JSON requests sent with RpcClient. GetFeatureMap runs the Tcon collector first and the
 * Attention collector second. Each collector catches its own exceptions and logs their message, so
 * a failure only leaves that collector's key out. Instances come from GetInstance, which keeps one
 * shared object.
 */
using System;
using System.Security.Cryptography;
using Microsoft.Win32;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Converters;
using System.Diagnostics;
using GarneVel;

namespace SEHeartBeatAddin
{
    public class PanelAgent
    {
        public static PanelAgent _instance = null;
        private static readonly object _obj = new object();

        /// <summary>
        /// The lock keeps creation to a single instance when several threads call at once.
        /// </summary>
        public static PanelAgent GetInstance()
        {
            lock (_obj)
            {
                if (_instance == null)
                {
                    _instance = new PanelAgent();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Tcon and Attention write different keys, so their order does not change the result; the
        /// map is empty when both fail or report no ability.
        /// </summary>
        public Dictionary<String, String> GetFeatureMap()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Dictionary<String, String> map = new Dictionary<string, string>();
            
            // Collect Screen tcon
            GetFeatureState_Tcon(ref map);

            // Collect Screen Atttention
            GetFeatureState_Attention(ref map);
            
            sw.Stop();
            // Integer division logs whole seconds: 2500 ms is logged as 2.
            LogUtil.Logger.Info($"---> Panel Cost Time: {sw.ElapsedMilliseconds / 1000}");
            return map;

        }

        #region [Screen-Tcon]
        /// <summary>
        /// Makes three requests on one client: the Tcon ability, then the colour manager details,
        /// which can stop the method, then the current state. The state becomes the
        /// Colormanagement.Tcon key.
        /// </summary>
        public void GetFeatureState_Tcon(ref Dictionary<string, string> map)
        {
            LogUtil.Logger.Info($"=====> Start Tcon");
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D"); ;

            // Check ability first
            Request getAbilityRequest = new Request()
            {
                Contract = "Vantage.SmartEngineTconColor",
                Command = "GetAbility"
            };
            try
            {
                string response = client.MakeRequest(getAbilityRequest.ToJson());
                LogUtil.Logger.Info($"Tcon GetAbility Response: {response}");
                JObject jResponse = JObject.Parse(response);

                int errorCode = jResponse["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    LogUtil.Logger.Info($"Tcon GetAbility ErrorCode is {errorCode}, return");
                    return;
                }

                string payload = jResponse["payload"].ToString();
                if (string.IsNullOrEmpty(payload))
                {
                    LogUtil.Logger.Info("Tcon Payload is NULL, return");
                    return;
                }

                // The ability payload is a JSON string holding an "ability" number; any value but
                // 1 ends the method with no key.
                int ability = JObject.Parse(payload)["ability"].ToObject<int>();
                if (ability != 1)
                {
                    LogUtil.Logger.Info($"No Tcon Ability");
                    return;
                }

                // Check if current platform does not support xrite, return
                Request getColorManagerDetailsRequest = new Request()
                {
                    Contract = "Vantage.SmartEngineColorManager",
                    Command = "GetColorManagerDetails"
                };
                response = client.MakeRequest(getColorManagerDetailsRequest.ToJson());
                jResponse = JObject.Parse(response);

                // A non-zero error code here does not return; the method still goes on to read the
                // Tcon state. Only an empty payload or the "11" prefix below stops it.
                errorCode = jResponse["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    LogUtil.Logger.Info($"GetColorManagerDetails ErrorCode is {errorCode}, do not support xrite");
                }
                else
                {
                    payload = jResponse["payload"].ToString();
                    if (string.IsNullOrEmpty(payload))
                    {
                        LogUtil.Logger.Info("Xrite GetColorManagerDetails payload is NULL");
                        return;
                    }
                    else
                    {
                        string colorTypeDetail = JObject.Parse(payload)["ColorTypeDetail"].ToObject<string>();
                        // When the first two characters are both '1', no Tcon key is written. A
                        // string shorter than two characters throws, and the catch logs the
                        // message.
                        if (colorTypeDetail[0] == '1' && colorTypeDetail[1] == '1')
                        {
                            LogUtil.Logger.Info("Current is the machine which support YogaMonitor, so return");
                            return;
                        }
                    }
                   

                }


                // Get exact tcon status
                Request getStatusRequest = new Request()
                {
                    Contract = "Vantage.SmartEngineTconColor",
                    Command = "GetColorManagerState"
                };
                response = client.MakeRequest(getStatusRequest.ToJson());
                LogUtil.Logger.Info($"Tcon GetColorManagerState Response: {response}");
                jResponse = JObject.Parse(response);

                errorCode = jResponse["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    LogUtil.Logger.Info($"Get ColorManagerState ErrorCode is {errorCode}, return");
                    return;
                }

                payload = jResponse["payload"].ToString();
                if (string.IsNullOrEmpty(payload))
                {
                    LogUtil.Logger.Info("Tcon GetColorManagerState Payload is NULL");
                    return;
                }

                // Unlike the ability reply, this payload is read directly as a number rather than
                // parsed as nested JSON.
                int TconState = jResponse["payload"].ToObject<int>();
                // State 1 maps to "sRGB", 2 to "AdobeRGB", 3 to "P3" and 5 to "Auto"; 4 and any
                // other value write no key.
                if (TconState == 1)
                {
                    map["Features.HardwareSettings.Display.Colormanagement.Tcon"] = "sRGB";
                    LogUtil.Logger.Info("Tcon state: sRGB");
                }
                else if (TconState == 2)
                {
                    map["Features.HardwareSettings.Display.Colormanagement.Tcon"] = "AdobeRGB";
                    LogUtil.Logger.Info("Tcon state: AdobeRGB");
                }
                else if (TconState == 3)
                {
                    map["Features.HardwareSettings.Display.Colormanagement.Tcon"] = "P3";
                    LogUtil.Logger.Info("Tcon state: P3");
                }
                else if (TconState == 5)
                {
                    map["Features.HardwareSettings.Display.Colormanagement.Tcon"] = "Auto";
                    LogUtil.Logger.Info("Tcon state: Auto");
                }
                else
                {
                    LogUtil.Logger.Info($"Tcon state Error! Not in Range");
                }
            }
            catch (System.Exception err)
            {
                // Catches every exception from all three requests and logs only its message, not
                // the stack.
                LogUtil.Logger.Info($"Warning !!! Message: {err.Message}");
            }

        }
        #endregion

        #region [Screen-Attention]
        /// <summary>
        /// Sends one Get-Attention request and maps the nested "status" text to the AdaptiveDimming
        /// key.
        /// </summary>
        public void GetFeatureState_Attention(ref Dictionary<string, string> map)
        {
            LogUtil.Logger.Info($"=====> Start Attention");
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");

            Request getAttentionRequest = new Request()
            {
                Contract = "Vantage.SmartAttention",
                Command = "Get-Attention"
            };

            try
            {
                string response = client.MakeRequest(getAttentionRequest.ToJson());
                JObject jResponse = JObject.Parse(response);
                // The raw response is logged only after parsing succeeds, so for malformed JSON
                // only the exception message reaches the log.
                LogUtil.Logger.Info($"Attention Response: {response}");

                int errorCode = jResponse["errorcode"].ToObject<int>();
                if (errorCode != 0)
                {
                    LogUtil.Logger.Info($"Get Attention ErrorCode is {errorCode}, return");
                    return;
                }

                string payload = jResponse["payload"].ToString();
                if (string.IsNullOrEmpty(payload))
                {
                    LogUtil.Logger.Info("Attention payload is null, return");
                    return;
                }

                JObject attention = JObject.Parse(payload);
                string AttentionStatus = attention["status"].ToString();
                // Status "0" means no ability and writes nothing, "1" writes "Off", "2" writes
                // "On", and anything else is logged as out of range.
                if (AttentionStatus == "0")
                {
                    LogUtil.Logger.Info($"No Attention Ability");
                }
                else if (AttentionStatus == "1")
                {
                    map["Features.HardwareSettings.Display.AdaptiveDimming"] = "Off";
                    LogUtil.Logger.Info($"Attention state: Off");
                }
                else if (AttentionStatus == "2")
                {
                    map["Features.HardwareSettings.Display.AdaptiveDimming"] = "On";
                    LogUtil.Logger.Info($"Attention state: On");
                }
                else
                {
                    LogUtil.Logger.Info($"Attention Error! Not in range");
                }
            }
            catch (Exception err)
            {
                // A missing "status" or "errorcode" key throws and ends up here with no
                // AdaptiveDimming key written.
                LogUtil.Logger.Info($"Warning!!! Message: {err.Message}");
            }
        }

        #endregion
    }
}
