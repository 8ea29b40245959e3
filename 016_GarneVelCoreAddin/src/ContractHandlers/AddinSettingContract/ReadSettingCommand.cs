using System;
using GarneVel.CoreAddin.ContractHandlers.AddinSettingContract.LocalSettings;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.CoreAddin.ContractHandlers.AddinSettingContract
{
    public static class ReadSettingCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var request = Serialization<SettingRequest>.FromJson(payload);
            if (string.IsNullOrEmpty(request?.Table) || request.Key == null)
            {
                return new Response { ErrorCode = 400, ErrorDesc = "table and key are required" };
            }
            return new Response { ErrorCode = 0, Payload = LocalSettingsDb.Read(request.Table, request.Key) };
        }
    }
}
