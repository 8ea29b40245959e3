/*
 * Runs the thermal execution tool for a JSON request and returns the tool's result as the response
 * payload. Any exception is reported as an error response.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Utils;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using Newtonsoft.Json;
using System;

namespace NormeVik.ContractHandlers.DoExecutionTool
{
    public static class DoExecutionThermalToolCommand
    {
        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                var doThermalToolRequest = JsonConvert.DeserializeObject<DoThermalToolRequest>(req.Payload.TrimLineBreak());
                var executionToolService = new ExecutionToolService();

                // progressCallback is handed straight to the service, so the service can send
                // progress responses to the caller.
                var result = executionToolService.DoExecutionThermalTool(doThermalToolRequest, progressCallback);
                // Only ErrorDesc and Payload are set here; Type keeps the default that Response
                // gives it.
                return new Response
                {
                    ErrorDesc = "Success",
                    Payload = result.Result
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }
    }
}
