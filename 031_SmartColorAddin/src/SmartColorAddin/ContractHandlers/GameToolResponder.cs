/*
 * Exposes the game-tool commands as handlers with the dispatcher's (payload, progress callback)
 * signature. Each handler wraps a call to the shared GameToolAgent in a synchronous Response.
 * ErrorCode is always 0 and ErrorDesc is always "Succeed"; the outcome of a setter travels only in
 * the payload, as the agent's status string. The progress callback is never used. Parsing failures
 * are not caught here and reach RequestDispatcher, whose catch turns them into an error response.
 */
using Evritra.VantageService.Utilities.Contract;
using System;

namespace SmartColorAddin.ContractHandlers
{
    class GameToolResponder
    {
        /// <summary>
        /// The incoming payload is only logged; the result is the agent's combined status object.
        /// </summary>
        public static Response GetAbility(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetAbility" + payload);

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Synchronous
            };
            response.Payload = GameToolAgent.GetInstance().GetAbility();
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response GetAuxiliaryAimingState(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetKbdBasicInfo" + payload);

            // Payload is the aiming state as a decimal string, "0" when nothing has been stored.
            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = GameToolAgent.GetInstance().GetAuxiliaryAimingState(),
                Type = ResponseType.Synchronous
            };
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response SetAuxiliaryAimingState(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetProfileInfo" + payload);

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Synchronous
            };
            // int.Parse throws on an empty, non-numeric or out-of-range payload, so the request
            // fails before the registry is touched. Example: "2" stores 1, and later reads return
            // "2".
            int value = int.Parse(payload);
            response.Payload = GameToolAgent.GetInstance().SetAuxiliaryAimingState(value);
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response GetAuxiliaryAimingColor(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetKbdBasicInfo" + payload);

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = GameToolAgent.GetInstance().GetAuxiliaryAimingColor(),
                Type = ResponseType.Synchronous
            };
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response SetAuxiliaryAimingColor(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetProfileInfo" + payload);

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Synchronous
            };
            // The raw payload is passed on as the color string; an empty payload makes the agent
            // store its default color.
            response.Payload = GameToolAgent.GetInstance().SetAuxiliaryAimingColor(payload);
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response GetFPSState(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetKbdBasicInfo" + payload);

            // Payload is the FPS state as a decimal string, with the same offset encoding as the
            // aiming state.
            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = GameToolAgent.GetInstance().GetFPSState(),
                Type = ResponseType.Synchronous
            };
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response SetFPSState(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetProfileInfo" + payload);

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Synchronous
            };
            int value = int.Parse(payload);
            // The agent's status string is not assigned to the response, so this response always
            // carries an empty payload, whatever the write returned.
            GameToolAgent.GetInstance().SetFPSState(value);
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response GameToolReset(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetProfileInfo" + payload);

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.Synchronous
            };
            // Writing 1 stores 0 for both modes, so both states read back as 1 afterwards. The
            // stored color and ability are left unchanged, and the setter status strings are
            // dropped.
            GameToolAgent.GetInstance().SetAuxiliaryAimingState(1);
            GameToolAgent.GetInstance().SetFPSState(1);
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response GameToolStart(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("GetProfileInfo" + payload);

            // The payload is the StartSEGameTool result, which is always "true".
            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = GameToolAgent.GetInstance().StartSEGameTool(),
                Type = ResponseType.Synchronous
            };
            LogUtil.Logger.Info(response.Payload);
            return response;
        }
    }
}
