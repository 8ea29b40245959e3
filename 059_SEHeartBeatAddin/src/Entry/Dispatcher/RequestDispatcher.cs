/*
 * Routes a request to a handler by a two-level lookup, first on Contract and then on Command.
 * Unknown pairs produce a 404 response, and exceptions are converted into error responses.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using SEHeartBeatAddin.ContractHandlers;

namespace SEHeartBeatAddin.Entry.Dispatcher
{
    /// <summary>
    /// Signature every handler registered in ContractHandlerMap must match.
    /// </summary>
    public delegate Response CommandHandler(Request payload,
        System.Action<Response> progressCallback = null);

    public static class RequestDispatcher
    {
        /// <summary>
        /// Exactly one route is registered: contract "SystemManagement.SEMetrics" with command
        /// "Get-SEHeartBeatMetrics".
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<
            string, Dictionary<string, CommandHandler>>()
        {
            {"SystemManagement.SEMetrics",new Dictionary<string, CommandHandler>()
            {{"Get-SEHeartBeatMetrics", SEHeartBeatAddinResponder.GetSEHeartBeatMetricsCommand }}}
        };

        public static Response HandleRequest(Request req, System.Action<Response> progressCallback = null)
        {
            try
            {
                if (ContractHandlerMap.ContainsKey(req.Contract))
                {
                    if (ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                    {
                        return ContractHandlerMap[req.Contract][req.Command](req, progressCallback);
                    }
                }

                // Reached when either key is missing. For example, Contract "X" with Command "Y"
                // yields ErrorDesc "X-Y is not supported".
                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.JSON
                };
            }
            catch (System.Exception e)
            {
                // The exception's HResult becomes the error code. A null Contract or Command would
                // reach this path, because Dictionary lookups throw on null keys.
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message,
                    Type = ResponseType.JSON
                };
            }
        }
    }
}
