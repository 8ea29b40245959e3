/*
 * Exposes camera contract handlers. Each one logs the command, makes one call on the SECameraAgent
 * singleton and returns its string result as the Payload of a Response marked success with error
 * code 0. The Get handlers call the agent without arguments, while SetGlareState and
 * SetAvatarState hand the caller's payload straight to the agent.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;

namespace SmartDisplayAddin.ContractHandlers
{
    public class SECameraResponder
    {
        #region public Method Handler

        public static Response GetCameraAbility(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetCameraAbility command ");
           
            // Nothing from payload reaches the agent here; the agent's result string is returned
            // unchanged.
            string ret=SECameraAgent.GetInstance().GetCameraAbility();

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Success
            };
            return response;
        }

        public static Response GetCameraState(string payload, Action<Response> reportProgress)
        {
            Logger.Info("GetCameraState command ");

            string ret = SECameraAgent.GetInstance().GetCameraState();

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Success
            };
            return response;
        }
        public static Response SetGlareState(string payload, Action<Response> reportProgress)
        {
            Logger.Info("SetGlareState command ");


            // The payload goes to the agent without being inspected, and whatever string the agent
            // returns becomes the response Payload.
            string ret = SECameraAgent.GetInstance().SetGlareState(payload);

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Success
            };
            return response;
        }
        public static Response SetAvatarState(string payload, Action<Response> reportProgress)
        {
            Logger.Info("SetAvatarState command ");

            // Follows the same pattern as SetGlareState: the payload is forwarded as is, and
            // success is reported whatever the agent returns.
            string ret = SECameraAgent.GetInstance().SetAvatarState(payload);

            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = ret,
                Type = ResponseType.Success
            };
            return response;
        }

        #endregion
		
        #region -- constructor --

        static SECameraResponder() { }

        ~SECameraResponder() { }

        #endregion
    }
}
