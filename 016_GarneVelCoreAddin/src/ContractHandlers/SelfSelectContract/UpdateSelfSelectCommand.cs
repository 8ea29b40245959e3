using System;
using GarneVel.CoreAddin.ContractHandlers.AddinSettingContract.LocalSettings;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace GarneVel.CoreAddin.ContractHandlers.SelfSelectContract
{
    /// <summary>
    /// Keeps the customer's self-selected configuration (any JSON object) in the settings store.
    /// </summary>
    public static class UpdateSelfSelectCommand
    {
        internal const string Table = "CustomerInfo.SelfSelect";
        internal const string Key = "Config";

        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var config = JObject.Parse(payload);
            return new Response { ErrorCode = LocalSettingsDb.Write(Table, Key, config.ToString(Newtonsoft.Json.Formatting.None)) ? 0 : 500 };
        }
    }
}
