/*
 * Bridges contract commands to a smart-boost backend and pushes backend notifications out as
 * custom events. Each command method sends a command name and a JSON or raw string through
 * SESmartBoostAgent.Instance.SyncSendMsg and waits for the reply string. Some methods return that
 * reply unchanged; others parse it and pull out one field. The single instance registers
 * NotifyUIRefresh with EventMerge when it is built, so callbacks reach the event hub from then on.
 */
using System;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace SESmartBoostAddin.ContractHandlers
{
    /// <summary>
    /// Process-wide singleton; callers reach it only through GetInstance because the constructor is
    /// private.
    /// </summary>
    public class SmartBoostAgent
    {
        /// <summary>
        /// Built during static initialisation, so the constructor and its callback registration run
        /// only once.
        /// </summary>
        private static readonly SmartBoostAgent _instance = new SmartBoostAgent();
        private static EventWaitHandle waitHandle = new ManualResetEvent(false);

        /// <summary>
        /// NotifyUIRefresh is registered here, so the callback exists from the first GetInstance
        /// call on.
        /// </summary>
        private SmartBoostAgent()
        {
            EventMerge.GetInstance().RegisteryCallback(NotifyUIRefresh);
        }

        public static SmartBoostAgent GetInstance()
        {
            return _instance;
        }

        #region Contract commands

        /// <summary>
        /// Rebuilds the reply into two fields. For example, the reply
        /// {"ability":3,"items":{"F501601":1}} becomes {"ability":3,"status":1}. A missing key
        /// makes the int cast throw, and reply text that is not a JSON object makes Parse throw;
        /// neither is caught here.
        /// </summary>
        public string GetAbility()
        {
            int iAbility = 0;
            int iStatus = 0;

            string sResult = SESmartBoostAgent.Instance.SyncSendMsg("ability", string.Empty);
            JObject jObj = JObject.Parse(sResult);
            if (jObj != null)
            {
                iAbility = (int)jObj["ability"];
                iStatus = (int)jObj["items"]["F501601"];
            }
            JObject outputJObj = new JObject()
            {
                {"ability", iAbility},
                {"status", iStatus}
            };

            return outputJObj.ToString();
        }

        /// <summary>
        /// Returns the backend's "performance_state" value as an int, or 0 if nothing is parsed.
        /// </summary>
        public int GetPerformanceState()
        {
            int iState = 0;

            string sResult = SESmartBoostAgent.Instance.SyncSendMsg("get_performance_state", string.Empty);
            JObject jObj = JObject.Parse(sResult);
            if (jObj != null)
            {
                iState = (int)jObj["performance_state"];
            }
            return iState;
        }

        /// <summary>
        /// Wraps the mode as {"performance_state": iMode}. Returns true only when the reply's
        /// "error_code" is 0; any other code gives false.
        /// </summary>
        public bool SetPerformanceState(int iMode)
        {
            bool bSuccessed = false;
            JObject jObj = new JObject()
            {
                {"performance_state", iMode}
            };
            string sResult = SESmartBoostAgent.Instance.SyncSendMsg("set_performance_state", jObj.ToString());
            JObject outputJObj = JObject.Parse(sResult);
            if (outputJObj != null)
            {
                bSuccessed = ((int)outputJObj["error_code"]) == 0;
            }
            return bSuccessed;
        }

        /// <summary>
        /// Battery-life counterpart of GetPerformanceState, reading "batterylife_state".
        /// </summary>
        public int GetBatterylifeState()
        {
            int iState = 0;

            string sResult = SESmartBoostAgent.Instance.SyncSendMsg("get_batterylife_state", string.Empty);
            JObject jObj = JObject.Parse(sResult);
            if (jObj != null)
            {
                iState = (int)jObj["batterylife_state"];
            }
            return iState;
        }

        /// <summary>
        /// Battery-life counterpart of SetPerformanceState, with the same error_code rule.
        /// </summary>
        public bool SetBatterylifeState(int iMode)
        {
            bool bSuccessed = false;
            JObject jObj = new JObject()
            {
                {"batterylife_state", iMode}
            };
            string sResult = SESmartBoostAgent.Instance.SyncSendMsg("set_batterylife_state", jObj.ToString());
            JObject outputJObj = JObject.Parse(sResult);
            if (outputJObj != null)
            {
                bSuccessed = ((int)outputJObj["error_code"]) == 0;
            }
            return bSuccessed;
        }

        /// <summary>
        /// The caller's string is sent as is and the reply string is returned unparsed, so both
        /// formats are decided between caller and backend.
        /// </summary>
        public string GetPerformanceAppState(string strParameter)
        {
            return SESmartBoostAgent.Instance.SyncSendMsg("get_performance_app_state", strParameter);
        }

        public string SetPerformanceAppState(string strParameter)
        {
            return SESmartBoostAgent.Instance.SyncSendMsg("set_performance_app_state", strParameter);
        }

        public string GetBatterylifeAppState(string strParameter)
        {
            return SESmartBoostAgent.Instance.SyncSendMsg("get_batterylife_app_state", strParameter);
        }

        public string SetBatterylifeAppState(string strParameter)
        {
            return SESmartBoostAgent.Instance.SyncSendMsg("set_batterylife_app_state", strParameter);
        }

        public string GetAppList()
        {
            return SESmartBoostAgent.Instance.SyncSendMsg("get_app_list", string.Empty);
        }

        /// <summary>
        /// The backend reply is discarded, so the caller gets no report of success or failure.
        /// </summary>
        public void Reset()
        {
            SESmartBoostAgent.Instance.SyncSendMsg("uninstall_resetsetting", string.Empty);
        }

        #endregion

        #region Events
        /// <summary>
        /// Wraps the callback data unchanged as the args of a custom event with a fixed name and
        /// fires it through EventHelper after logging it.
        /// </summary>
        internal void NotifyUIRefresh(string strData)
        {
            Evritra.VantageService.Utilities.EventHub.EventArgs.Event eventInfo = new Evritra.VantageService.Utilities.EventHub.EventArgs.Event
            {
                Name = "SESmartBoostAddinAppListEvent",
                EventArgs = strData
            };
            LogUtil.Logger.Info("Fire Custom Event: Name = " + eventInfo.Name + ", EventArgs = " + eventInfo.EventArgs);
            Evritra.VantageService.Utilities.EventHub.EventHelper.FireCustomEvent(eventInfo);
        }
        #endregion
    }

}
