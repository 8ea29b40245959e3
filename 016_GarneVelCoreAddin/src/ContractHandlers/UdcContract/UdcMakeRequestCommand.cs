/*
 * Forwards a JSON UDC request to a UdcClient and wraps its reply as a JSON Response. Clients are
 * cached per target for the life of the process.
 */
using System;
using System.Collections.Concurrent;
using GarneVel.CoreAddin.ContractHandlers.UdcContract.Entity;
using GarneVel.IpcStructures;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.UdcContract
{
    public class UdcMakeRequestCommand
    {
        /// <summary>
        /// Keyed by the lower-cased "targetId_targetName", so targets differing only in letter case
        /// share one client.
        /// </summary>
        private static readonly ConcurrentDictionary<string, UdcClient> UdcClients =
            new ConcurrentDictionary<string, UdcClient>();

        /// <summary>
        /// Error codes: 404 for a missing or empty command, the client's own code when the reply
        /// carries a nonzero ErrorCode, and 498 for any exception. On success the payload holds the
        /// message id and the response data.
        /// </summary>
        public static Response MakeRequestHandle(string payload, Action<Response> progressCallback)
        {
            var response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
            };
            try
            {
                var request = Serialization<UdcRequest>.FromJson(payload);
                if (string.IsNullOrEmpty(request.Command))
                {
                    response.ErrorCode = 404;
                    response.ErrorDesc = "Udc.MakeRequest exception: Request command is missing or empty!";
                    return response;
                }
                
                // For example, TargetId "Abc" and TargetName "Svc" give "abc_svc"; a null part
                // contributes an empty string.
                var targetKey = (request.TargetId + "_" + request.TargetName).ToLowerInvariant();
                if (!UdcClients.TryGetValue(targetKey, out var client))
                {
                    client = new UdcClient(request.TargetId, request.TargetName);
                    UdcClients[targetKey] = client;
                }
                var udcResponseIpcMessage = client.MakeRequest(request.Command, request.Data, request.Timeout);
                if (udcResponseIpcMessage.ErrorCode != 0)
                {
                    response.ErrorCode = udcResponseIpcMessage.ErrorCode;
                    response.ErrorDesc = "Udc.MakeRequest exception: " + udcResponseIpcMessage.ErrorMessage;
                    return response;
                }
                response.Payload = new UdcResponse
                {
                    MessageId = udcResponseIpcMessage.MessageId,
                    ResponseData = udcResponseIpcMessage.Data,
                }.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode = 498;
                response.ErrorDesc = "Udc.MakeRequest exception: " + e.Message;
            }

            return response;
        }
    }
}
