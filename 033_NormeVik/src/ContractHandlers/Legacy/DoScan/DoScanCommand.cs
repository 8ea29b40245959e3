/*
 * Runs a scan through BaseContract.Instance in two flavors that differ only in the CLIConfig
 * passed. Handle uses a default config, while HandleCommercial also asks for scan results to be
 * stored in WMI. Both share DoScan, which turns exceptions into error responses.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Engine.Modules;
using NormeVik.Engine.Services;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.Legacy.DoScan
{
    public static class DoScanCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            CLIConfig cliConfig = new CLIConfig();
            return DoScan(payload, progressCallback, cliConfig);
        }

        public static Response HandleCommercial(string payload, Action<Response> progressCallback = null)
        {
            var cliConfig = new CLIConfig()
            {
                ShouldStoreScanResultsInWMI = true
            };

            return DoScan(payload, progressCallback, cliConfig);
        }

        private static Response DoScan(string payload, Action<Response> progressCallback, CLIConfig cliConfig)
        {
            try
            {
                var result = BaseContract.Instance.DoScan(payload, progressCallback, cliConfig);

                // Only Payload is set on success; Type and ErrorDesc keep the Response defaults.
                return new Response
                {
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
