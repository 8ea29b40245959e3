/*
 * Routes each contract request to its handler through a two-level table, looked up first by
 * contract name and then by command name. The table holds one contract with ten SmartBoost
 * commands, each mapped to a SmartBoostResponder handler that gets the request payload and the
 * progress callback. A request that matches no entry, or an exception thrown during lookup or
 * handling, is turned into an error response instead of reaching the host.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;

namespace SESmartBoostAddin.Entry.Dispatcher
{
    /// <summary>
    /// RequestDispatcher
    /// </summary>
    public static class RequestDispatcher
    {
        /// <summary>
        /// Contract handler map
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>
        {
            {
                ContractConstants.ContractName,
                new Dictionary<string, CommandHandler>
                {
                    {ContractConstants.GetAbility, ContractHandlers.SmartBoostResponder.GetAbilityCommand},
                    {ContractConstants.GetPerformanceState, ContractHandlers.SmartBoostResponder.GetPerformanceStateCommand},
                    {ContractConstants.SetPerformanceState, ContractHandlers.SmartBoostResponder.SetPerformanceStateCommand},
                    {ContractConstants.GetBatterylifeState, ContractHandlers.SmartBoostResponder.GetBatterylifeStateCommand},
                    {ContractConstants.SetBatterylifeState, ContractHandlers.SmartBoostResponder.SetBatterylifeStateCommand},
                    {ContractConstants.GetBatterylifeAppState, ContractHandlers.SmartBoostResponder.GetBatterylifeAppStateCommand},
                    {ContractConstants.SetBatterylifeAppState, ContractHandlers.SmartBoostResponder.SetBatterylifeAppStateCommand},
                    {ContractConstants.GetPerformanceAppState, ContractHandlers.SmartBoostResponder.GetPerformanceAppStateCommand},
                    {ContractConstants.SetPerformanceAppState, ContractHandlers.SmartBoostResponder.SetPerformanceAppStateCommand},
                    {ContractConstants.GetAppList, ContractHandlers.SmartBoostResponder.GetAppListCommand},
                }
            },           
        };

        /// <summary>
        /// Handle request
        /// </summary>
        /// <param name="req">request</param>
        /// <param name="progressCallback">callback action</param>
        /// <returns>request handling result</returns>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            // A null request, contract or command makes the lookup throw; the catch below turns
            // that into an error response like any handler failure.
            try
            {
                // Handle contract request
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler's response is returned unchanged, and progressCallback is passed
                    // along as given, which is null when the caller left it out.
                    return ContractHandlerMap[req.Contract][req.Command].Invoke(req.Payload, progressCallback);
                }
                else
                {
                    // Both lookups must succeed, so a known contract with an unknown command gets
                    // this same reply. Example: contract "X" with command "Y" yields ErrorCode 404
                    // and ErrorDesc "X-Y is not supported".
                    return new Response
                    {
                        ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                        ErrorCode = 404,
                        Type = ResponseType.Async
                    };
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.ToString());
                // HResult becomes the error code and Message the description; the full exception
                // text, including the stack, goes only to the log.
                return new Response {ErrorCode = e.HResult, ErrorDesc = e.Message, Type = ResponseType.Async};
            }
        }
    }
}
