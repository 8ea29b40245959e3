/*
 * Contract handlers for the attention feature. Each validates the caller's payload, forwards it to
 * the SmartAttentionAgent singleton and returns the agent's JSON as a synchronous Response.
 * Rejected input keeps ErrorCode 0 and an empty payload, and only changes ErrorDesc to "Invalid
 * parameter".
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System;

namespace SmartPanelAddin.ContractHandlers
{
    public class SmartAttentionResponder
    {
        /// <summary>
        /// Takes no input: the payload is only logged, and the agent's JSON reply becomes the
        /// response payload.
        /// </summary>
        internal static Response GetAttentionCommand(string payload, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("===> GetAttentionCommand " + payload);

            Response Response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.SyncData
            };

            string Payload = SmartAttentionAgent.Instance.GetAttention();
            Response.Payload = Payload;

            LogUtil.Logger.Info("===> GetAttentionCommand Response: " + Payload);

            return Response;
        }


        internal static Response SetAttentionStatusCommand(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info("SetAttentionStatusCommand " + payload);
            Response Response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.SyncData
            };
            string Payload = string.Empty;
            // Only the exact strings "1" and "2" are accepted; "01" or " 1" is rejected without
            // reaching the plugin.
            if ((payload == "1") || (payload == "2"))
            {
                Payload = SmartAttentionAgent.Instance.SetAttentionStatus(payload);
                Response.Payload = Payload;

            }
            else
            {
                Response.ErrorDesc = "Invalid parameter";
            }
            LogUtil.Logger.Info("===> SetAttentionStatusCommand Response: " + Payload);

            return Response;
        }

        internal static Response SetAttentionDelayCommand(string payload, Action<Response> progressCallback)
        {
            LogUtil.Logger.Info("SetAttentionDelayCommand " + payload);
            Response Response = new Response()
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.SyncData
            };
            string Payload = string.Empty;
            // Accepts delays from 5 to 60 inclusive, so "30" is forwarded and "4" is rejected. A
            // null payload converts to 0 and is rejected, while non-numeric text makes
            // Convert.ToInt16 throw.
            if ( (Convert.ToInt16(payload) >= 5) && (Convert.ToInt16(payload) <= 60) )
            {
                Payload = SmartAttentionAgent.Instance.SetAttentionDelay(payload);
                Response.Payload = Payload;

            }
            else
            {
                Response.ErrorDesc = "Invalid parameter";
            }
            LogUtil.Logger.Info("===> SetAttentionDelayCommand Response: " + Payload);

            return Response;
        }
    }
}
