/*
 * Serves four versions of the scan log contract from one code path. Each public handler tags the
 * call with a HandlerVersion, and HandleUnified turns that version into a ScanLogConfig.
 * GetScanLog hands the config to a new GetScanLogService and returns its Result as the payload.
 * Newer versions switch on more config flags, and only V4 reads the payload.
 */
using NormeVik.Core.DataTypes.GetScanLog;
using NormeVik.Core.Enums;
using NormeVik.Engine.Extensions;
using NormeVik.Engine.Modules;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using Evritra.VantageService.Utilities.Contract;
using System;

namespace NormeVik.ContractHandlers.Legacy.GetScanLog
{
    public static class GetScanLogCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            // The entry points differ only in the version they pass.
            return HandleUnified(payload, HandlerVersion.V1_0_0_0, progressCallback);
        }

        public static Response HandleV2(string payload, Action<Response> progressCallback = null)
        {
            return HandleUnified(payload, HandlerVersion.V2_0_0_3, progressCallback);
        }

        public static Response HandleV3(string payload, Action<Response> progressCallback = null)
        {
            return HandleUnified(payload, HandlerVersion.V3_0_0_0, progressCallback);
        }
        
        public static Response HandleV4(string payload, Action<Response> progressCallback = null)
        {
            return HandleUnified(payload, HandlerVersion.V4_0_0_0, progressCallback);
        }

        /// <summary>
        /// Unified handler for all GetScanLog versions.
        /// V1: Basic scan log
        /// V2: + bad sector recovery info
        /// V3: + battery capacity info
        /// V4: + scan date filter
        /// </summary>
        private static Response HandleUnified(string payload, HandlerVersion version, Action<Response> progressCallback)
        {
            try
            {
                // A fresh config is built per call. Its defaults are what V1 gets, and so does any
                // version the switch does not list.
                var scanLogConfig = new ScanLogConfig();

                // Apply version-specific configuration
                switch (version)
                {
                    case HandlerVersion.V2_0_0_3:
                        scanLogConfig.ShouldShowRecoverBadSectorsInfo = true;
                        break;

                    case HandlerVersion.V3_0_0_0:
                        scanLogConfig.ShouldShowRecoverBadSectorsInfo = true;
                        scanLogConfig.ShouldGetBatteryCapacityInfo = true;
                        break;

                    case HandlerVersion.V4_0_0_0:
                        // For V4 the payload is parsed into a GetScanLogRequest, and a null parse
                        // result leaves ScanDate null. If parsing throws, the exception lands in
                        // the catch below.
                        var request = payload.ParsePayload<GetScanLogRequest>();
                        scanLogConfig.ShouldShowRecoverBadSectorsInfo = true;
                        scanLogConfig.ShouldGetBatteryCapacityInfo = true;
                        scanLogConfig.ScanDate = request?.ScanDate;
                        break;
                }

                // GetScanLog catches its own exceptions, so the catch here only sees failures from
                // parsing and config setup.
                return GetScanLog(scanLogConfig);
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }


        /// <summary>
        /// Builds the response from the configured service call. Type is not set, so the Response
        /// default applies.
        /// </summary>
        private static Response GetScanLog(ScanLogConfig scanLogConfig)
        {
            try
            {
                var scanLogService = new GetScanLogService();
                var result = scanLogService.GetScanLog(scanLogConfig);
                return new Response
                {
                    Payload = result.Result,
                    ErrorDesc = "Success"
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }
    }
}
