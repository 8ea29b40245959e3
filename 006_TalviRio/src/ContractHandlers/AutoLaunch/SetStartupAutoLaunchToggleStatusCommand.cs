using Contracts.RequestType.Handlers;
using Evritra.VantageService.Utilities.Contract;
using TalviRio.AutoLaunch;
using System;
using System.ComponentModel.Composition;
namespace TalviRio.ContractHandlers.AutoLaunch
{
    /// <summary>
    /// defines SetStartupAutoLaunchToggleStatusCommand
    /// </summary>
    public class SetStartupAutoLaunchToggleStatusCommand 
    {
        /// <summary>
        /// Called when constract "SetStartupAutoLaunchToggleStatus" is invoked
        /// </summary>
        /// <param name="payload">json string</param>
        /// <param name="progressCallback">used to send progress info back to caller</param>
        public static new Evritra.VantageService.Utilities.Contract.Response Handle(string payload, Action<Evritra.VantageService.Utilities.Contract.Response> progressCallback = null)
        {
            // Goes through the same responder instance as the Get handler, so reads and writes
            // share one object.
            return VantageAutoLaunchResponder.GetInstance().ResponseSetStartupAutoLaunchToggle(payload, progressCallback);
        }
    }
}
