/*
 * Serves the items-to-scan request through one generic path that Handle, HandleV3 and HandleV4
 * share. Handle deserializes the payload as ItemsToScanRequest, and the other two as
 * ItemsToScanRequestV3. HandleV4 differs from HandleV3 only in passing false for hiding untestable
 * modules. The shared path validates the payload against the chosen type, then deserializes it
 * with line breaks trimmed and hands it to GetItemsToScanService. It returns the service's answer
 * serialized as JSON.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.DataTypes;
using NormeVik.Core.DataTypes.GetItemsToScan;
using NormeVik.Core.Utils;
using NormeVik.Engine.Services;
using NormeVik.Engine.Utils;
using NormeVik.Utils;
using Newtonsoft.Json;
using System;

namespace NormeVik.ContractHandlers.Legacy.GetItemsToScan
{
    public static class GetItemsToScanCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            return HandleGetItemsToScan<ItemsToScanRequest>(payload);
        }

        public static Response HandleV3(string payload, Action<Response> progressCallback = null)
        {
            return HandleGetItemsToScan<ItemsToScanRequestV3>(payload);
        }

        public static Response HandleV4(string payload, Action<Response> progressCallback = null)
        {
            return HandleGetItemsToScan<ItemsToScanRequestV3>(payload, false);
        }

        private static Response HandleGetItemsToScan<T>(string payload, bool hideUntestableModules = true)
        {
            try
            {
                // Validation runs before anything else, so a payload that fails it throws straight
                // into the catch and no service is ever created.
                PayloadValidation.ThrowIfNotValid<T>(payload, false);

                GetItemsToScanService getItemsToScanService = new GetItemsToScanService();
                IItemsToScanRequest itemsToScanRequest = GetItemsToScanRequest<T>(payload);
                ItemsToScanResponse itemsToScan = getItemsToScanService.GetItemsToScan(itemsToScanRequest, hideUntestableModules);

                return new Response
                {
                    Payload = itemsToScan.ToJson()
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }

        private static IItemsToScanRequest GetItemsToScanRequest<T>(string payload)
        {
            // The cast needs T to implement IItemsToScanRequest; otherwise it throws
            // InvalidCastException, which the caller's catch turns into an error response.
            return (IItemsToScanRequest)JsonConvert.DeserializeObject<T>(StringUtils.TrimLineBreak(payload));
        }
    }
}
