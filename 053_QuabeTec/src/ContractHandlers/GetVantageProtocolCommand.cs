/*
 * Picks a protocol URI for the caller to open, without launching anything itself. If the companion
 * package is installed for the current user, the payload selects a deep link, and unknown payloads
 * keep the dashboard link. If it is not installed, a Store product page URI is returned.
 * Exceptions are logged, and the response still reports success with the current uri.
 */
using System;
using System.Linq;
using QuabeTec.Util;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Windows.Management.Deployment;

namespace QuabeTec.ContractHandlers
{
    public class GetVantageProtocolCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var resp = new Response
            {
                Type = ResponseType.Immediate
            };
            // This default is kept whenever the payload matches no case or the package lookup
            // throws.
            var uri = "evritra-vantage3:dashboard";

            try
            {
                var vantageApp =
                    new PackageManager().FindPackagesForUser(string.Empty, "E046963F.EvritraCompanion_k1h2ywk1493x8");

                if (vantageApp.Any())
                {
                    switch (payload)
                    {
                        case "BatteryDetail":
                            // {0:D} writes the random integer as plain decimal digits. For
                            // example, 42 gives "...batterydetail=42".
                            uri = string.Format("evritra-vantage3:device-settings?batterydetail={0:D}",
                                RandomHelper.GetRandomInt());
                            break;
                        case "Power":
                        case "BatteryHealth":
                        case "BatteryWaranty":
                            uri = "evritra-vantage3:power";
                            break;
                    }
                }
                else
                {
                    uri = "ms-windows-store://pdp/?ProductId=9WZDNCRFJ4MV";
                }
            }
            catch (Exception e)
            {
                Logger.Info("Exception while handle GetVantageProtocolCommand. ErrMsg: " + e.Message);
            }

            resp.ErrorCode = 0;
            resp.ErrorDesc = "Succeed";
            resp.Payload = uri;

            return resp;
        }
    }
}
