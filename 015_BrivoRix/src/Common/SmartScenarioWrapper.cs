/*
 * Sends one RPC request to the "Vantage.SmartScenarioAddin" contract with command "SetDispatch".
 * The payload is "1" when the detected type is Consumer and "0" for any other type. Failures while
 * building or sending the request are logged, not thrown.
 */
using GarneVel;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using System;

namespace BrivoRix.Common
{
    public class SmartScenarioWrapper
    {
        public void InitailSmartScenarioAddin()
        {
            try
            {
                var request = new Request
                {
                    Contract = "Vantage.SmartScenarioAddin",
                    Command = "SetDispatch",
                    Payload = AdaptiveModesEnvironment.GetVantageType(false) == VantageType.Consumer ? "1" : "0",
                    ClientId = "SmartModesAddin"
                }.ToJson();

                const string clientId = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
                var rpcClient = new RpcClient(clientId);
                rpcClient.MakeRequest(request, null, null);
            }
            catch (Exception ex)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Error("Initail smart scenario addin fail: " + ex.Message);
            }
        }
    }
}
