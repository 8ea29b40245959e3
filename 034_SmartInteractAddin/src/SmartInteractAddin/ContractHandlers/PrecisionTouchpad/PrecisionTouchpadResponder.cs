/*
 * Routes precision touchpad commands by name to the singleton agent and answers unknown names with
 * CommandNotSupported. It also exposes a separate handler, not one of the routed cases, that
 * decides support from a WMI method on the EVRITRA_UTILITY_DATA class.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System.Management;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace SmartInteractAddin.ContractHandlers.PrecisionTouchpad
{
    public class PrecisionTouchpadResponder
    {
        /// <summary>
        /// The request and progress callback are passed through unchanged, so streaming applies
        /// only to Get-PrecisionTouchPadOnSystemChange.
        /// </summary>
        public static Response HandleCommand(Request request, Action<Response> reportProgress)
        {
            switch (request.Command)
            {
                case "Get-PrecisionTouchPad":
                    return PrecisionTouchpadAgent.GetInstance().GetPrecisionTouchPad(request, reportProgress);
                case "Set-PrecisionTouchPad":
                    return PrecisionTouchpadAgent.GetInstance().SetPrecisionTouchPad(request, reportProgress);
                case "Get-PrecisionTouchPadOnSystemChange":
                    return PrecisionTouchpadAgent.GetInstance().GetPrecisionTouchPadOnSystemChange(request, reportProgress);
                default:
                    {
                        // This response has no payload, and its description names both the
                        // contract and the command.
                        Response res = new Response
                        {
                            ErrorDesc = request.Contract + "-" + request.Command + " is not supported",
                            ErrorCode = (int)ResponseError.CommandNotSupported,
                            Type = ResponseType.Finished
                        };
                        return res;
                    }
            }
        }

        /// <summary>
        /// Reports support as a hand-built JSON payload of the form {"support": true|false}. It
        /// always answers Succeed, even when WMI fails, and in that case the answer is false.
        /// </summary>
        public static Response DoesSupportPrecisionTouchPad(Request request, Action<Response> reportProgress)
        {
            string ifSupport = "false";
            try
            {
                using (var wmiData = new ManagementObjectSearcher(@"root\wmi", "SELECT * FROM EVRITRA_UTILITY_DATA"))
                {
                    foreach (ManagementObject data in wmiData.Get())
                    {
                        // Each instance returned by the query is asked in turn; the first one that
                        // reports support ends the search.
                        ManagementBaseObject inputParameters = data.GetMethodParameters("GetIfSupportOrVersion");
                        inputParameters["datatype"] = (int)SupportOrVersionDataType.OSBitType;

                        ManagementBaseObject output = data.InvokeMethod("GetIfSupportOrVersion", inputParameters, null);

                        if (output != null)
                        {
                            uint capabilityBit = (uint)output["Data"];
                            // Support is reported when the returned Data is numerically at least
                            // BitTouchPad. For example, Data equal to BitTouchPad or larger gives
                            // true, and anything smaller gives false.
                            if (capabilityBit >= (uint)DoesSupportPrecisionTouchPadBit.BitTouchPad)
                            {
                                ifSupport = "true";
                                break;
                            }
                        }
                    }
                }
            }
            catch (ManagementException err)
            {
                Console.WriteLine("ManagementException " + err.ToString());
            }
            catch (Exception err)
            {
                Console.WriteLine("Exception " + err.ToString());
            }

            Response response = new Response
            {
                ErrorCode = ((int)ResponseError.Succeed),
                ErrorDesc = "Succeed",
                Payload = "{\"support\": " + ifSupport + "}",
                Type = ResponseType.Finished
            };
            return response;
        }
    }
}
