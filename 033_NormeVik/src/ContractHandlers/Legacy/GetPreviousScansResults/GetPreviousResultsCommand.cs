/*
 * Serves three versions of the previous-scan-results request, which differ only in how they build
 * a ScanLogConfig and which service call they make. Version 1 uses a default config and fetches
 * the previous results. Version 2 also switches on battery capacity info. Version 3 reads a log
 * count from the payload and fetches multiple results instead. Each service call has its own
 * try/catch, and the outer catch in HandleUnified also covers payload parsing, so every failure
 * path ends in the shared exception factory.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.DataTypes.GetPreviousResult;
using NormeVik.Core.Enums;
using NormeVik.Engine.Extensions;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.GetPreviousScansResults
{
    public static class GetPreviousResultsCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return HandleUnified(payload, HandlerVersion.V1, progressCallback);
        }

        public static Response HandleV2(string payload, Action<Response> progressCallback = null)
        {
            return HandleUnified(payload, HandlerVersion.V2, progressCallback);
        }

        public static Response HandleV3(string payload, Action<Response> progressCallback = null)
        {
            return HandleUnified(payload, HandlerVersion.V3, progressCallback);
        }

        private static Response HandleUnified(string payload, HandlerVersion version, Action<Response> progressCallback)
        {
            try
            {
                var scanLogConfig = new ScanLogConfig();

                // Only V3 reads the payload. V1 and V2 ignore it, so any payload works for them.
                switch (version)
                {
                    case HandlerVersion.V2:
                        scanLogConfig.ShouldGetBatteryCapacityInfo = true;
                        return GetPreviousResults(scanLogConfig);
                    case HandlerVersion.V3:
                        var previousResultRequest = payload.ParsePayload<GetPreviousResultRequest>();

                        scanLogConfig.ShouldGetBatteryCapacityInfo = true;
                        // A null parsed request or a null NumberOfLogs falls back to 0. For
                        // example, a payload carrying NumberOfLogs 5 sets 5, and a payload that
                        // parses to null sets 0.
                        scanLogConfig.NumberOfLogs = previousResultRequest?.NumberOfLogs ?? 0;

                        return GetMultiplePreviousResults(scanLogConfig);
                    case HandlerVersion.V1:
                    // Any version value other than V2 or V3 gets the V1 behaviour of a default
                    // config.
                    default:
                        return GetPreviousResults(scanLogConfig);
                }
            }
            catch (Exception e)
            {
                return ResponseUtilities.ExceptionMessageFactory(e);
            }
        }


        private static Response GetMultiplePreviousResults(ScanLogConfig scanLogConfig)
        {
            try
            {
                var getResults = new GetPreviousResultsService().GetMultiplePreviousResults(scanLogConfig);
                return new Response()
                {
                    ErrorDesc = "Success",
                    Payload = getResults
                };
            }
            catch (Exception e)
            {
                return ResponseUtilities.ExceptionMessageFactory(e);
            }
        }

        private static Response GetPreviousResults(ScanLogConfig scanLogConfig)
        {
            try
            {
                var getResults = new GetPreviousResultsService().GetPreviousResults(scanLogConfig);
                return new Response()
                {
                    ErrorDesc = "Success",
                    Payload = getResults
                };
            }
            catch (Exception e)
            {
                return ResponseUtilities.ExceptionMessageFactory(e);
            }
        }
    }
}
