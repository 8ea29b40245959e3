/*
 * Static contract handlers that turn a payload string into a Response by calling the
 * SmartBoostAgent singleton. Each handler logs its input, calls one agent method and logs the
 * payload it returns. Numeric and boolean results are turned into text, and JSON results pass
 * through as they came. Every handler builds its Response with ErrorCode 0 and type Success, so an
 * outcome can only be read from the payload. The reportProgress callback is never called.
 */
using System;

using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.RegistryUtil;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SESmartBoostAddin.ContractHandlers
{
    /// <summary>
    /// Each public method matches the CommandHandler delegate signature, so it can be registered as
    /// a command handler.
    /// </summary>
    public class SmartBoostResponder
    {
        /// <summary>
        /// The payload is only logged. The agent's two-field JSON string becomes the response
        /// payload.
        /// </summary>
        public static Response GetAbilityCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetAbilityCommand " + payload);
            string sResult = SmartBoostAgent.GetInstance().GetAbility();

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = sResult,
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("GetAbilityCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// The state is sent as decimal text, for example "2". A parsing exception in the agent is
        /// not caught here and propagates to the caller.
        /// </summary>
        public static Response GetPerformanceStateCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetPerformanceStateCommand " + payload);
            int iState = SmartBoostAgent.GetInstance().GetPerformanceState();

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = iState.ToString(),
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("GetPerformanceStateCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// A failed backend set still gives a Success response. Only the payload text "false" shows
        /// the failure.
        /// </summary>
        public static Response SetPerformanceStateCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SetPerformanceStateCommand " + payload);
            int iMode;
            // A payload that is not a valid int leaves iMode at 0, so that 0 is what gets sent.
            // For example, "abc" or an empty payload sends {"performance_state": 0}.
            int.TryParse(payload, out iMode);

            bool bState = SmartBoostAgent.GetInstance().SetPerformanceState(iMode);

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = bState ? "true" : "false",
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("SetPerformanceStateCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// Same shape as GetPerformanceStateCommand, for the battery-life state.
        /// </summary>
        public static Response GetBatterylifeStateCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetBatterylifeStateCommand " + payload);
            int iState = SmartBoostAgent.GetInstance().GetBatterylifeState();

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = iState.ToString(),
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("GetBatterylifeStateCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// Same parsing rule as the performance setter: an unparsable payload sends mode 0, and the
        /// result comes back as "true" or "false".
        /// </summary>
        public static Response SetBatterylifeStateCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SetBatterylifeStateCommand " + payload);
            int iMode;
            int.TryParse(payload, out iMode);
            bool bState = SmartBoostAgent.GetInstance().SetBatterylifeState(iMode);
            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = bState ? "true" : "false",
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("SetBatterylifeStateCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// The payload is passed to the agent untouched and the reply is returned untouched, with
        /// no JSON checks in either direction.
        /// </summary>
        public static Response GetPerformanceAppStateCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetPerformanceAppStateCommand " + payload);
            string strResult = SmartBoostAgent.GetInstance().GetPerformanceAppState(payload);

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = strResult,
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("GetPerformanceAppStateCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// Same pass-through pattern for the set variant.
        /// </summary>
        public static Response SetPerformanceAppStateCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SetPerformanceAppStateCommand " + payload);
            string strResult = SmartBoostAgent.GetInstance().SetPerformanceAppState(payload);

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = strResult,
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("SetPerformanceAppStateCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// Same pass-through pattern for battery-life per-app state.
        /// </summary>
        public static Response GetBatterylifeAppStateCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetBatterylifeAppStateCommand " + payload);
            string strResult = SmartBoostAgent.GetInstance().GetBatterylifeAppState(payload);

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = strResult,
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("GetBatterylifeAppStateCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// Same pass-through pattern for setting battery-life per-app state.
        /// </summary>
        public static Response SetBatterylifeAppStateCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("SetBatterylifeAppStateCommand " + payload);
            string strResult = SmartBoostAgent.GetInstance().SetBatterylifeAppState(payload);

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = strResult,
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("SetBatterylifeAppStateCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// The request payload is ignored apart from logging, because the agent sends an empty
        /// argument.
        /// </summary>
        public static Response GetAppListCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetAppListCommand " + payload);

            string sResult = SmartBoostAgent.GetInstance().GetAppList();

            Response resp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = sResult,
                Type = ResponseType.Success
            };

            LogUtil.Logger.Info("GetAppListCommand end Payload:" + resp.Payload);
            return resp;
        }

        /// <summary>
        /// Turns any parse failure into null instead of an exception, so callers must test for
        /// null.
        /// </summary>
        private static JObject ConvertToJson(string str)
        {
            try
            {
                return JObject.Parse(str);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the value as a registry string through RegistryHelper. Exceptions are logged and
        /// swallowed, so the caller cannot tell whether the write succeeded.
        /// </summary>
        private static void WriteRegistry(string path, string key, string value)
        {
            try
            {
                new RegistryHelper().WriteValue(path, key, value, true, RegistryValueType.String);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("WriteRegistry error: " + e.Message);
            }
        }
    }
}
