/*
 * Routes each Request to a handler by looking up its contract name and then its command name in a
 * fixed two-level table built in the constructor. Telemetry commands go to the injected
 * IAddinContractHandler, and metric preference commands go to the static
 * MetricsPreferenceResponder methods. Unknown contract and command pairs return a 404 response.
 * Any exception a handler throws is turned into an error response instead of escaping.
 */
using Common.ContractHandlers;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;

namespace Common.Entry
{
    public class RequestDispatcher
    {
        private readonly Dictionary<string, Dictionary<string, CommandHandler>> _contractHandlerMap;
        private readonly IAddinContractHandler _contractHandler;

        /// <summary>
        /// Shared shape of every table entry; progressCallback defaults to null, and the static
        /// responder methods fit it as method groups.
        /// </summary>
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);

        public RequestDispatcher(IAddinContractHandler contractHandler)
        {
            _contractHandler = contractHandler;
            // Keys use the default case-sensitive string comparer, so "logevent" is not found; the
            // ActiveUploading entry discards both the payload and the callback.
            _contractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                ["Vantage.Telemetry"] = new Dictionary<string, CommandHandler>
                {
                    ["LogEvent"] = contractHandler.HandleLogEventCmd,
                    ["LogEnforcedEvent"] = contractHandler.HandleLogEnforcedEventCmd,
                    ["LogEnforcedAutoTrimPiiEvent"] = contractHandler.HandleLogEnforcedAutoTrimPiiEventCmd,
                    ["LogEnforcedFullPackageEvent"] = contractHandler.HandleLogEnforcedFullPackageEventCmd,
                    ["LogPrioritizedEvent"] = contractHandler.HandleLogImmediateEventCmd ,
                    ["ActiveUploading"] = ((string payload, Action<Response> response) =>
                    { return contractHandler.HandleActiveUploadingCmd(); }),
                    ["Get-MetricsSettings"] = contractHandler.HandleGetMetricsSettingsCmd,
                    ["LogCompositedEvent"] = contractHandler.HandleLogCompoundEventCmd,
                },
                ["MetricPreferences"] = new Dictionary<string, CommandHandler>
                {
                    ["Get-AppMetricCollectionSetting"] = MetricsPreferenceResponder.GetAppMetricsSetting,
                    ["Set-AppMetricCollectionSettings"] = MetricsPreferenceResponder.SetAppMetricsSetting
                }
            };
        }

        public Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both levels are checked before indexing; a null Contract or Command makes
                // ContainsKey throw, and the catch below reports that.
                if (_contractHandlerMap.ContainsKey(req.Contract) &&
                    _contractHandlerMap[req.Contract].ContainsKey(req.Command))
                    return _contractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);

                // The description joins contract and command with a dash, e.g.
                // "MetricPreferences-Foo is not supported".
                return new Response()
                { ErrorDesc = req.Contract + "-" + req.Command + " is not supported", ErrorCode = 404, Type = ResponseType.None };
            }
            catch (Exception e)
            {
                // The exception's HResult becomes the error code and Type is left at its default,
                // so callers see this code instead of 404 or 498.
                return new Response()
                {
                    ErrorCode = e.HResult, ErrorDesc = e.Message
                };
            }
        }
    }
}
