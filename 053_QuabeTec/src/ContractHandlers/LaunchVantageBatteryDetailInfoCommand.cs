/*
 * Launches a protocol URI that opens the companion app at a battery or power page, or its Store
 * page when the app is missing. The payload-to-URI mapping matches GetVantageProtocolCommand, with
 * one difference: an unrecognised payload maps to an empty string and is rejected instead of
 * falling back to the dashboard. Only an exception puts a JSON error into Payload; other failures
 * set just ErrorCode and ErrorDesc.
 */
using System;
using System.Linq;
using QuabeTec.PayloadTypes;
using QuabeTec.Util;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Windows.Management.Deployment;
using WidgetShared.Utilities;

namespace QuabeTec.ContractHandlers
{
    public class LaunchVantageBatteryDetailInfoCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            Logger.Info("[Handle] Launch VantageWidget Command Handle begin.");
            var resp = new Response
            {
                Payload = string.Empty,
                Type = ResponseType.Immediate
            };

            try
            {
                var pkgMgr = new PackageManager();
                // An empty user security ID makes PackageManager search the current user's
                // packages. An empty result means the app is not installed for that user.
                var vantageApp =
                    pkgMgr.FindPackagesForUser(string.Empty, "E046963F.EvritraCompanion_k1h2ywk1493x8");

                string uri;
                if (vantageApp.Any())
                {
                    switch (payload)
                    {
                        case "BatteryDetail":
                            uri = string.Format("evritra-vantage3:device-settings?batterydetail={0:D}",
                                RandomHelper.GetRandomInt());
                            break;
                        case "Power":
                        case "BatteryHealth":
                        case "BatteryWaranty":
                            uri = "evritra-vantage3:power";
                            break;
                        default:
                            uri = string.Empty;
                            break;
                    }
                }
                else
                {
                    uri = "ms-windows-store://pdp/?ProductId=9WZDNCRFJ4MV";
                }

                // This is reachable only when the app is installed and the payload matched no
                // case, for example payload "Settings". Nothing is launched then.
                if (uri == string.Empty)
                {
                    Logger.Error("[Handle] GetBatteryWidgetStatus  Command is empty");
                    resp.ErrorCode = -1;
                    resp.ErrorDesc = "Command is empty";

                    return resp;
                    
                }
                // A false return from the protocol launch reports failure with no exception
                // message.
                if (!ProcessUtil.StartProcessByProtocol(uri))
                {
                    Logger.Error("[Handle] GetBatteryWidgetStatus  Command failed");
                    resp.ErrorCode = -1;
                    resp.ErrorDesc = "Failed";

                    return resp;
                }

                resp.ErrorCode = 0;
                resp.ErrorDesc = "Succeed";
                Logger.Info("[Handle] Launch VantageWidget Command Handle Success.");
            }
            catch (Exception e)
            {
                var errResp = new ExceptionResponse
                {
                    Message = e.Message
                };
                resp.Payload = errResp.ToJson();
                resp.ErrorCode = -1;
                resp.ErrorDesc = "Failed";
                Logger.Error("[Handle] Launch VantageWidget failed error: " + e.Message);
            }

            return resp;
        }
    }
}
