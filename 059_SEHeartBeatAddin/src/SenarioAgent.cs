/*
 * Reports the automatic-mode state and the current scenario mode by querying another add-in over
 * RPC. GetFeatureMap times a single call to GetFeatureState_AutoMatic_CurrentMode, which fills a
 * dictionary passed by ref. That method first sends "GetAbility" and continues only when the
 * payload is "1". It then sends "GetSceneStatus" and parses the payload's inner JSON fields
 * chgtype and stype into up to two keys. Every unexpected value ends the method early, leaving
 * whatever keys were already written. The resulting map is merged by SEHeartBeatAgent.
 */
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SEHeartBeatAddin
{
    public class SenarioAgent
    {
        public static SenarioAgent _instance = null;
        /// <summary>
        /// Static and set only to true in the code shown. Every path that does not set it returns
        /// before the later check.
        /// </summary>
        public static bool _ability = false;
        private static readonly object _obj = new object();
        public static SenarioAgent GetInstance()
        {
            lock (_obj)
            {
                if (_instance == null)
                {
                    _instance = new SenarioAgent();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Always returns a map, possibly empty. Exceptions from the RPC calls or JSON parsing
        /// propagate to the caller's task. The elapsed time is logged in whole seconds, truncated.
        /// </summary>
        public Dictionary<string, string> GetFeatureMap()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            Dictionary<string, string> map = new Dictionary<string, string>();
            GetFeatureState_AutoMatic_CurrentMode(ref map);

            stopWatch.Stop();
            LogUtil.Logger.Info(string.Format("---> Senario Cost Time: {0}", stopWatch.ElapsedMilliseconds / 1000));

            return map;
        }

        /// <summary>
        /// Response fields are read by the lowercase names "errorcode" and "payload". Any non-zero
        /// errorcode stops the method before the map is touched.
        /// </summary>
        public void GetFeatureState_AutoMatic_CurrentMode(ref Dictionary<string, string> map)
        {
            LogUtil.Logger.Info("=====> Start Scenario");
            RpcClient client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
            Request getAbilityRequest = new Request { Contract = "Vantage.SmartScenarioAddin", Command = "GetAbility" };
            JObject objGetAblity;

            try
            {
                // Only FormatException is caught around this first exchange. Other exceptions,
                // such as a JSON parse error, leave the method and fault the task started by
                // SEHeartBeatAgent, which then drops this agent's keys.
                var result = client.MakeRequest(getAbilityRequest.ToJson());
                LogUtil.Logger.Info("Scenario Payload resposne: " + result);
                objGetAblity = JObject.Parse(result);
                var getAblityErrorcode = objGetAblity["errorcode"].ToObject<int>();
                if (getAblityErrorcode != 0)
                {
                    LogUtil.Logger.Info(string.Format("Attention ErrorCode is {0}, return", getAblityErrorcode));
                    return;
                }

                if (string.IsNullOrEmpty(objGetAblity["payload"].ToString()))
                {
                    LogUtil.Logger.Info("Scenario GetAbility Payload is NULL, return");
                    return;
                }

                var payloadGetAblity = objGetAblity["payload"].ToString();
                // The ability payload must be exactly "0" or "1". Any other text ends the method
                // without adding keys.
                if (payloadGetAblity == "0")
                {
                    LogUtil.Logger.Info("No Senario ability, return");
                    return;
                }
                else if (payloadGetAblity == "1")
                {
                    _ability = true;
                }
                else
                {
                    LogUtil.Logger.Info("Scenario Error! Not in range");
                    return;
                }
            }
            catch (FormatException e)
            {
                LogUtil.Logger.Info("Warning!!! Message: " + e.Message);
                return;
            }
            if (_ability == false)
            {
                return;
            }

            JObject objGetSceneStatus;
            Request getSceneStatus = new Request { Contract = "Vantage.SmartScenarioAddin", Command = "GetSceneStatus" };
            // This second exchange is outside the try block, so any exception here propagates to
            // the caller.
            objGetSceneStatus = JObject.Parse(client.MakeRequest(getSceneStatus.ToJson()));
            var errorcode = objGetSceneStatus["errorcode"].ToObject<int>();
            if (errorcode != 0)
            {
                LogUtil.Logger.Info(string.Format("Get SceneStatus ErrorCode is {0}, return", errorcode));
                return;
            }

            var payload = objGetSceneStatus["payload"].ToString();
            if (string.IsNullOrEmpty(payload))
            {
                LogUtil.Logger.Info("GetSceneStatus payload is null, return");
                return;
            }

            // The payload is itself a JSON string, so it is parsed again. chgtype 1 means Off and
            // 2 means On. Any other value stops the method before a mode key is written.
            var modeValue = JObject.Parse(payload)["chgtype"].ToObject<int>();
            if (modeValue == 1)
            {
                map["Features.HardwareSettings.Modes.Automatic"] = "Off";
                LogUtil.Logger.Info("Scenario auto state: Off");
            }
            else if (modeValue == 2)
            {
                map["Features.HardwareSettings.Modes.Automatic"] = "On";
                LogUtil.Logger.Info("Scenario auto state: On");
            }
            else
            {
                LogUtil.Logger.Info("Scenario Error! Not in range");
                return;
            }

            // stype selects the mode name, and the prefix depends on chgtype. For example, chgtype
            // 2 with stype 5 writes Automatic "On" and CurrentMode "AutoGaming", while chgtype 1
            // with stype 8 writes "Off" and "ManualMeeting".
            var senarioValue = JObject.Parse(payload)["stype"].ToObject<int>();
            if (senarioValue == 3)
            {
                map["Features.HardwareSettings.Modes.CurrentMode"] = modeValue == 2 ? "AutoCommon" : "ManualCommon";
                LogUtil.Logger.Info("Current Senario Mode: Common");
            }
            else if (senarioValue == 4)
            {
                map["Features.HardwareSettings.Modes.CurrentMode"] = modeValue == 2 ? "AutoLearning" : "ManualLearning";
                LogUtil.Logger.Info("Current Senario Mode: Learning");
            }
            else if (senarioValue == 5)
            {
                map["Features.HardwareSettings.Modes.CurrentMode"] = modeValue == 2 ? "AutoGaming" : "ManualGaming";
                LogUtil.Logger.Info("Current Senario Mode: Gaming");
            }
            else if (senarioValue == 6)
            {
                map["Features.HardwareSettings.Modes.CurrentMode"] = modeValue == 2 ? "AutoMedia" : "ManualMedia";
                LogUtil.Logger.Info("Current Senario Mode: Media");
            }
            else if (senarioValue == 8)
            {
                map["Features.HardwareSettings.Modes.CurrentMode"] = modeValue == 2 ? "AutoMeeting" : "ManualMeeting";
                LogUtil.Logger.Info("Current Senario Mode: Meeting");
            }
            else if (senarioValue == 9)
            {
                map["Features.HardwareSettings.Modes.CurrentMode"] = modeValue == 2 ? "AutoCreative" : "ManualCreative";
                LogUtil.Logger.Info("Current Senario Mode: Creative");
            }
            else
            {
                // An stype outside the listed values, such as 7, leaves only the Automatic key in
                // the map.
                LogUtil.Logger.Info("Current Senario Mode Error! Not in range");
            }
        }
    }
}
