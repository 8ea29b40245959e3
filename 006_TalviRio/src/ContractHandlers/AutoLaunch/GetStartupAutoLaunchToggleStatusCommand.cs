using Contracts.RequestType.Handlers;
using Evritra.VantageService.Utilities.Contract;
using TalviRio.AutoLaunch;
using System;
using System.ComponentModel.Composition;
namespace TalviRio.ContractHandlers.AutoLaunch
{
    /// <summary>
    /// defines GetStartupAutoLaunchToggleStatus
    /// </summary>
    public class GetStartupAutoLaunchToggleStatusCommand
    {
        /// <summary>
        /// Called when constract "GetStartupAutoLaunchToggleStatus" is invoked
        /// </summary>
        /// <param name="payload">json string</param>
        /// <param name="progressCallback">used to send progress info back to caller</param>
        public static new Evritra.VantageService.Utilities.Contract.Response Handle(string payload, Action<Evritra.VantageService.Utilities.Contract.Response> progressCallback = null)
        {
            // All request handling, including payload checks, is delegated to the shared responder
            // instance. This handler adds no validation of its own.
            return VantageAutoLaunchResponder.GetInstance().ResponseGetStartupAutoLaunchToggle(payload, progressCallback);
        }
    }
}
