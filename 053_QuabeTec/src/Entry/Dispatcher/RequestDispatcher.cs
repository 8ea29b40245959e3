/*
 * Maps an incoming request to its command handler by two string keys, contract then command, and
 * returns whatever that handler returns. A pair that is not in the table gets a 404 response. An
 * exception from a handler or from the lookup becomes an error response instead of propagating.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using QuabeTec.ContractHandlers;

namespace QuabeTec.Entry.Dispatcher
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Only the BatteryWidget contract is registered. Keys use the default case-sensitive
        /// comparer, so get-systempowerstatus does not match Get-SystemPowerStatus.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>()
            {
                ["BatteryWidget"] = new Dictionary<string, CommandHandler>()
                {
                    ["Enable"] = EnableCommand.Handle,
                    ["Disable"] = DisableCommand.Handle,
                    ["Get-SystemPowerStatus"] = GetSystemPowerStatusCommand.Handle,
                    ["Get-BatteryWidgetStatus"] = GetBatteryWidgetStatusCommand.Handle,
                    ["Launch-VantageBatteryDetailInfo"] = LaunchVantageBatteryDetailInfoCommand.Handle,
                    ["Get-BatteryWidgetCapability"] = GetBatteryWidgetCapabilityCommand.Handle,
                    ["Get-BatteryWidgetCapabilityEx"] = GetBatteryWidgetCapabilityExCommand.Handle,
                    ["Get-VantageProtocol"] = GetVantageProtocolCommand.Handle,
                    ["Relaunch"] = RelaunchCommand.Handle,
                    ["Read-WidgetHostStatus"] = WidgetHostStatusCommands.ReadHandle,
                    ["Write-WidgetHostStatus"] = WidgetHostStatusCommands.WriteHandle,
                    ["TriggerRegisterSpecificEvent"] = TriggerRegisterEventCommands.TriggerRegister,
                    ["TriggerUnRegisterSpecificEvent"] = TriggerRegisterEventCommands.TriggerUnregister,
                    ["ReloadUI"] = ReloadUICommand.Handle
                }
            };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // Both keys must match before the handler is called with the request payload and
                // the caller's progress callback. A null contract or command makes ContainsKey
                // throw, which ends in the catch below.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                else
                {
                    // An unknown pair, say BatteryWidget-Foo, returns ErrorCode 404 with the
                    // description BatteryWidget-Foo is not supported and no payload.
                    return new Response()
                    { ErrorDesc = $"{req.Contract}-{req.Command} is not supported", ErrorCode = 404, Type = ResponseType.UNARY };
                }
            }
            catch (Exception e)
            {
                // Exceptions from handlers come back as their HResult, with Type UNARY as the 404.
                return new Response() { ErrorCode = e.HResult, ErrorDesc = e.Message, Type = ResponseType.UNARY };
            }
        }
    }
}
