/*
 * Entry points for scenario commands: each logs its payload, forwards to ScenarioAgent either
 * directly or through SEActionMapping, and wraps the result in a one-shot Response. Every handler
 * here reports ErrorCode 0 and "Succeed", so any failure can only show up in the payload text.
 * Scene-mode changes are serialized by a static lock because the mapping blocks on a shared
 * signal.
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Threading;

namespace SmartScenarioAddin.ContractHandlers
{
    public class ScenarioResponder
    {
        /// <summary>
        /// Static, so the lock covers every caller of SetSceneModeCommand in the process.
        /// </summary>
        private static object SetSceneModeCommandLockObject = new object();

        /// <summary>
        /// Maps the agent's bool to payload "1" or "0".
        /// </summary>
        public static Response GetAbilityCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetAbilityCommand " + payload);
            bool isSupport = ScenarioAgent.Instance.GetAbility();

            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = isSupport ? "1":"0",
                Type = ResponseType.Once
            };
        }

        /// <summary>
        /// Returns the agent's status text as the payload without checking it.
        /// </summary>
        public static Response GetSceneStatusCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetSceneStatusCommand " + payload);
            string ret = ScenarioAgent.Instance.GetSceneStatus();

            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Once
            };
        }

        /// <summary>
        /// Holds the lock for the whole mapping, including its wait on the agent's signal, so a
        /// second caller blocks here until the first mode change finishes; the payload is the mode
        /// call's text, empty for an unrecognized mode.
        /// </summary>
        public static Response SetSceneModeCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("SetSceneModeCommand " + payload);
            string ret = string.Empty;
            lock (SetSceneModeCommandLockObject)
            {               
                ret = SEActionMapping.SetSceneModeMapping(payload);
            }

            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Once
            };
        }

        /// <summary>
        /// The reset method's returned text is discarded; the reply payload is always "1".
        /// </summary>
        public static Response ResetSceneCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("ResetSceneCommand " + payload);
            SEActionMapping.ResetSceneMapping(payload);

            Response rsp = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = "1",
                Type = ResponseType.Once
            };
            // Delays the reply by 100 ms after the reset call has returned.
            Thread.Sleep(100);
            return rsp;
        }
        /// <summary>
        /// Passes the pause call's text through as the payload; RecogRestoreCommand does the same
        /// for restore.
        /// </summary>
        public static Response RecogPauseCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("RecogPauseCommand " + payload);
            string ret = ScenarioAgent.Instance.RecogPause();
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Once
            };
        }

        public static Response RecogRestoreCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("RecogRestoreCommand " + payload);
            string ret = ScenarioAgent.Instance.RecogRestore();
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Once
            };
        }

        /// <summary>
        /// Reply payload is fixed at "0" whatever Uninstall does.
        /// </summary>
        public static Response UninstallResetCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("UninstallResetCommand " + payload);
            ScenarioAgent.Instance.Uninstall();
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = "0",
                Type = ResponseType.Once
            };
        }

        /// <summary>
        /// The only handler that passes its payload straight to a ScenarioAgent call, returning
        /// that call's text.
        /// </summary>
        public static Response AutomationTestCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("AutomationTestCommand " + payload);
            string ret = ScenarioAgent.Instance.AutomationTest(payload);
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Once
            };
        }

        /// <summary>
        /// Passes true to GetCurrentProfileV2 and returns its text unchanged.
        /// </summary>
        public static Response GetCurrentProfileCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetCurrentProfileCommand " + payload);
            string ret = ScenarioAgent.Instance.GetCurrentProfileV2(true);
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Once
            };
        }

        public static Response CloseTipsCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("CloseTipsCommand " + payload);
            string ret = ScenarioAgent.Instance.CloseTips();
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Once
            };
        }

        /// <summary>
        /// Only an exact "1" turns dispatch on; any other payload, including null, turns it off,
        /// and the reply echoes the flag that was stored.
        /// </summary>
        public static Response SetDispatchCommand(string payload, Action<Response> reportProgress)
        {
            Logger.Info("SetDispatchCommand " + payload);
            bool isSupport = payload == "1";
            ScenarioAgent.Instance.IsSupportDispatch = isSupport;
            return new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = isSupport ? "1" : "0",
                Type = ResponseType.Once
            };
        }
    }
}
