using System;
using GarneVel.CoreAddin.ContractHandlers.AddinSettingContract.LocalSettings;
using Evritra.VantageService.Utilities.Contract;

namespace GarneVel.CoreAddin.ContractHandlers.SelfSelectContract
{
    /// <summary>
    /// Returns the configuration last stored by Update-Config, or 404 when there is none.
    /// </summary>
    public static class GetSelfSelectCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var config = LocalSettingsDb.Read(UpdateSelfSelectCommand.Table, UpdateSelfSelectCommand.Key);
            return config == null
                ? new Response { ErrorCode = 404, ErrorDesc = "No self-select configuration" }
                : new Response { ErrorCode = 0, Payload = config };
        }
    }
}
