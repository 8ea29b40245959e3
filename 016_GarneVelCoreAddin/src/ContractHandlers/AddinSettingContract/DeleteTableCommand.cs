using System;
using GarneVel.CoreAddin.ContractHandlers.AddinSettingContract.LocalSettings;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.AddinSettingContract
{
    public static class DeleteTableCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var request = Serialization<SettingRequest>.FromJson(payload);
            if (string.IsNullOrEmpty(request?.Table))
            {
                return new Response { ErrorCode = 400, ErrorDesc = "table is required" };
            }
            return new Response { ErrorCode = LocalSettingsDb.DeleteTable(request.Table) ? 0 : 404 };
        }
    }
}
