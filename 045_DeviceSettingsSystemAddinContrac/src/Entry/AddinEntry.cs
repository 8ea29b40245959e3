using System;
using System.ComponentModel.Composition;
using DeviceSettingsSystemAddin.ContractHandlers.WMIHandler.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;

namespace DeviceSettingsSystemAddin.Entry
{
    /// <summary>
    /// Exported through MEF as IAddin. The host routes SystemManagement.BatteryDataCollection here;
    /// its commands are matched by BatteryDataCollectionAgent, any other contract gets 404.
    /// </summary>
    [Export(typeof(IAddin))]
    public class AddinEntry : AddinBase
    {
        public override string Name
        {
            get { return "DeviceSettingsSystemAddin"; }
        }

        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            try
            {
                if (req.Contract == "SystemManagement.BatteryDataCollection")
                {
                    return BatteryDataCollectionAgent.HandleCommand(req, progressCallback);
                }

                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.FinalResponse
                };
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.ToString());
                return new Response { ErrorCode = e.HResult, ErrorDesc = e.Message };
            }
        }
    }
}
