using System;
using System.Threading.Tasks;
using TalviRio.SupportDocs.Services;
using Contracts.RequestType.Handlers;
using Evritra.VantageService.Utilities.Contract;

namespace TalviRio.ContractHandlers.SupportDocuments
{
    /// <summary>
    /// Class used to handle all requests related to support documents with GetSupportDocuments contract.
    /// </summary>
    public class GetSupportDocumentsCommand 
    {
        /// <summary>
        /// Wrap the asychronous api as a synchronous api used in the contracts.
        /// </summary>
        public static new Evritra.VantageService.Utilities.Contract.Response Handle(string payload, Action<Evritra.VantageService.Utilities.Contract.Response> progressCallback = null)
        {
            // Blocks the calling thread until the async call completes. An exception thrown inside
            // reaches the caller wrapped in an AggregateException, not as the original type.
            return GetSupportDocuments(payload, progressCallback).Result;
        }

        /// <summary>
        /// Gets a list of support documents.
        /// </summary>
        /// <returns><see cref="Response"/> object containing a JSON payload _with_ a list of support documents.</returns>
        public async static Task<Evritra.VantageService.Utilities.Contract.Response> GetSupportDocuments(string payload, Action<Evritra.VantageService.Utilities.Contract.Response> progressCallback = null)
        {
            #region Invalid Parameter Check
            // Null, empty and whitespace-only payloads are rejected before any parsing, so
            // FromJson never sees them.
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

            // Input that is not blank but is malformed is not caught here. The parse error
            // propagates, through Handle as an AggregateException.
            var supportDocsRequest = PayloadTypes.SupportDocuments.GetSupportDocuments.SupportDocumentsRequest.FromJson(payload);
            var supportDocsResponse = await supportDocsAgent.GetSupportDocumentsAsync(supportDocsRequest);
            // Success is reported whenever the agent returns. A null agent result still yields
            // Success, with a null Payload.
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
