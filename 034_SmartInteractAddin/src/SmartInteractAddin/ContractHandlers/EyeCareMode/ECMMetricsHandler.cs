/*
 * Reports which color temperature backends the NightLight singleton detected, and whether reading
 * the color temperature through each one succeeded. It sends these as six key/value capabilities
 * serialized to JSON in a success Response. Any exception is turned into a Response carrying the
 * exception's HResult and message instead.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using SmartInteractAddin.ContractHandlers.EyeCareMode.Utils;
using SmartInteractAddin.MetricsCapability;
using Newtonsoft.Json;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode
{
    public class ECMMetricsHandler
    {
        public static Response GetCapabilityMetrics(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                MetricsCapabilityList capabilities = new MetricsCapabilityList();
                NightLight nlInstance = NightLight.Instance;

                // Each value is the ToString of the matching NightLight field, so the payload
                // shows those fields as they stand when this call runs.
                capabilities.CapabilityList.Add(new Capability() { Key = "IntelIGCLSupport", Value = nlInstance._isIntelIGCLSupport.ToString() });
                capabilities.CapabilityList.Add(new Capability() { Key = "IntelCUISupport", Value = nlInstance._isIntelCUISupport.ToString() });
                capabilities.CapabilityList.Add(new Capability() { Key = "AMDSupport", Value = nlInstance._isAMDSupport.ToString() });

                capabilities.CapabilityList.Add(new Capability() { Key = "IsIntelIGCLGetColorTempSuccess", Value = nlInstance._isIntelIGCLGetCTSuccess.ToString() });
                capabilities.CapabilityList.Add(new Capability() { Key = "IsIntelCUIGetColorTempSuccess", Value = nlInstance._isIntelCUIGetCTSuccess.ToString() });
                capabilities.CapabilityList.Add(new Capability() { Key = "IsAMDGetColorTempSuccess", Value = nlInstance._isAMDGetCTSuccess.ToString() });

                var contract = new Response()
                {
                    ErrorCode = 0,
                    ErrorDesc = "Success",
                    Payload = capabilities.ToJson(),
                    Type = ResponseType.Success
                };
                return contract;
            }
            catch (Exception e)
            {
                // Type is not assigned here, so the failure response keeps the enum's default
                // value and is not marked as success.
                var contract = new Response()
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message
                };
                return contract;
            }
        }
    }
}
