/*
 * Routes each contract request to its handler by looking up the contract name and then the command
 * name in a two-level table. Both an unknown pair and a thrown exception become an error Response
 * instead of reaching the host. The table is built once, in a static initializer.
 */
using Evritra.VantageService.Utilities.Contract;
using SmartScenarioAddin.ContractHandlers;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace SmartScenarioAddin.Entry.Dispatcher
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// The outer key is the contract name and the inner key is the command. Each handler takes
        /// the request payload and the progress callback and returns the response. A command not
        /// listed here gets a 404 answer.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap = new Dictionary<string, Dictionary<string, CommandHandler>>()
        {
            {
                ContractConstants.ContractName,new Dictionary<string,CommandHandler>() // 每个模块请务必在此处填写
                {
                    {ContractConstants.GetAbility,ScenarioResponder.GetAbilityCommand },
                    {ContractConstants.GetSceneStatus,ScenarioResponder.GetSceneStatusCommand },
                    {ContractConstants.SetSceneMode,ScenarioResponder.SetSceneModeCommand },
                    {ContractConstants.ResetScene,ScenarioResponder.ResetSceneCommand },
                    {ContractConstants.RecogPause,ScenarioResponder.RecogPauseCommand },
                    {ContractConstants.RecogRestore,ScenarioResponder.RecogRestoreCommand },
                    {ContractConstants.UninstallReset,ScenarioResponder.UninstallResetCommand },
                    {ContractConstants.AutomationTest, ScenarioResponder.AutomationTestCommand },
                    {ContractConstants.GetCurrentProfile, ScenarioResponder.GetCurrentProfileCommand },
                    {ContractConstants.CloseTips, ScenarioResponder.CloseTipsCommand },
                    {ContractConstants.SetDispatch, ScenarioResponder.SetDispatchCommand }
                }
            }
        };


        /// <summary>
        /// Dispatch Contract Request &amp; Return Specific Response
        /// </summary>
        /// <param name="req"></param>
        /// <param name="progressCallback"></param>
        /// <returns></returns>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // A null Contract or Command makes ContainsKey throw ArgumentNullException, which
                // the catch turns into an error response.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // Handler exceptions propagate to the catch below, so the host gets ErrorCode
                    // set to the exception's HResult and ErrorDesc set to its message.
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                // For example, command Foo on contract Vantage.SmartScenarioAddin yields ErrorDesc
                // "Vantage.SmartScenarioAddin-Foo is not supported" with code 404.
                return new Response()
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.Error
                };
            }
            catch (Exception e)
            {
                // Type is Error, as for the 404 response.
                return new Response()
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message,
                    Type = ResponseType.Error
                };
            }
        }
    }
}
