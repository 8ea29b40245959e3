/*
 * Exposes the LaunchSupportDocument contract synchronously by blocking on an async handler that
 * validates the payload, deserializes a launch request and awaits a new SupportDocsAgent. Blank or
 * whitespace payloads return an invalid-payload response before the agent is created. Otherwise
 * the response carries a success code, with the agent's result serialized into the payload, or a
 * null payload when the agent returns null.
 */
using System;
using System.Threading.Tasks;
using Contracts.RequestType.Handlers;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using TalviRio.SupportDocs.Services;

namespace TalviRio.ContractHandlers.SupportDocuments
{
    /// <summary>
    /// Class used to handle all requests related to support documents with LaunchSupportDocument contract.
    /// </summary>
    public class LaunchSupportDocumentCommand
    {
        /// <summary>
        /// Wrap the asychronous api as a synchronous api used in the contracts.
        /// </summary>
        public static new Evritra.VantageService.Utilities.Contract.Response Handle(string payload, Action<Evritra.VantageService.Utilities.Contract.Response> progressCallback = null)
        {
            // Result blocks the calling thread until the task finishes, and exceptions from it
            // surface wrapped in an AggregateException.
            return LaunchSupportDocument(payload, progressCallback).Result;
        }
        public async static Task<Evritra.VantageService.Utilities.Contract.Response> LaunchSupportDocument(String payload, Action<Evritra.VantageService.Utilities.Contract.Response> progressCallback = null)
        {
            #region Invalid Parameter Check
            // Whitespace-only payloads are rejected the same way as null or empty ones.
            if (String.IsNullOrWhiteSpace(payload))
            {
                return new Evritra.VantageService.Utilities.Contract.Response
                {
                    ErrorCode = (int)WCFErrorCode.General_Error_InvalidPayload,
                    ErrorDesc = "Invalid Parameters",
                    Payload = default(string),
                    Type = ResponseType.Payload
                };
            }
            #endregion

            var supportDocsAgent = new SupportDocsAgent();

            TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument.SupportDocumentLaunchRequest supportDocsRequest = PayloadTypes.SupportDocuments.LaunchSupportDocument.SupportDocumentLaunchRequest.FromJson(payload);
            var supportDocsResponse = await supportDocsAgent.LaunchSupportDocumentAsync(supportDocsRequest);

            return new Evritra.VantageService.Utilities.Contract.Response
            {
                ErrorCode = (int)WCFErrorCode.Success,
                ErrorDesc = "Succeed",
                Payload = supportDocsResponse?.ToJson(),
                Type = ResponseType.Payload
            };
        }
    }
}
