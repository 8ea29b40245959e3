/*
 * Routes a request to its handler through a two-level table keyed first by contract name and then
 * by command name, with both names taken from RpcConstants. Lookup misses and exceptions thrown by
 * handlers are turned into synchronous error responses instead of propagating to the host.
 */
using Evritra.VantageService.Utilities.Contract;
using SmartColorAddin.ContractHandlers;
using System;
using System.Collections.Generic;

namespace SmartColorAddin.Entry.Dispatcher
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Command names only need to be unique within a contract: GetAbility appears under both
        /// contracts and resolves by the request's contract. Adding a command takes a constant, a
        /// handler with the (payload, progress callback) signature and an entry here. Keys match
        /// with the dictionary's default case-sensitive string comparison.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                {
                    ContractConstants.ContractName,
                    new Dictionary<string, CommandHandler>
                    {
                        {ContractConstants.GetAbility, SmartColorResponder.GetAbility},
                        {ContractConstants.GetIs24H2OrLater, SmartColorResponder.GetIs24H2OrLater},
                        {ContractConstants.GetColorManagerState, SmartColorResponder.GetColorManagerState},
                        {ContractConstants.SetColorManagerState, SmartColorResponder.SetColorManagerState},
                        {ContractConstants.SetColorManagerStateByScene, SmartColorResponder.SetColorManagerStateByScene},
                        {ContractConstants.GetColorManagerType, SmartColorResponder.GetColorManagerType},
                        {ContractConstants.GetColorManagerDetails, SmartColorResponder.GetColorManagerDetails}

                    }
                },
                 {
                    GameToolContract.ContractName,
                    new Dictionary<string, CommandHandler>
                    {
                        {GameToolContract.GetAbility, GameToolResponder.GetAbility},
                        {GameToolContract.GetAuxiliaryAimingState, GameToolResponder.GetAuxiliaryAimingState},
                        {GameToolContract.SetAuxiliaryAimingState, GameToolResponder.SetAuxiliaryAimingState},
                        {GameToolContract.GetAuxiliaryAimingColor, GameToolResponder.GetAuxiliaryAimingColor},
                        {GameToolContract.SetAuxiliaryAimingColor, GameToolResponder.SetAuxiliaryAimingColor},
                        {GameToolContract.GetFPSState, GameToolResponder.GetFPSState},
                        {GameToolContract.SetFPSState, GameToolResponder.SetFPSState},
                        {GameToolContract.GameToolReset, GameToolResponder.GameToolReset},
                        {GameToolContract.GameToolStart, GameToolResponder.GameToolStart}

                    }
                }
            };

        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                LogUtil.Logger.Info("HandleRequest - start");
                // A null contract or command makes ContainsKey throw ArgumentNullException, which
                // the catch below turns into an error response.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler's Response is returned as is, including its own ErrorCode.
                    return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                // An unknown contract or command gives ErrorCode 404 with the description
                // "<contract>-<command> is not supported" and no payload.
                return new Response { ErrorDesc = req.Contract + "-" + req.Command + " is not supported", ErrorCode = 404, Type = ResponseType.Synchronous };
            }
            catch (Exception ex)
            {
                // The exception's HResult becomes the error code, for example when int.Parse in a
                // setter handler throws a FormatException.
                return new Response { ErrorCode = ex.HResult, ErrorDesc = ex.Message, Type = ResponseType.Synchronous };
            }
        }
    }
}
