/*
 * Routes each contract request to a handler through a two-level table, keyed first by contract
 * name and then by command name. Unknown pairs yield a 404 error response, and any exception
 * becomes an error response instead of propagating to the host. The table is built once by a
 * static initializer and covers four contracts: Tcon, TconColor, BiosOD and Smart Attention.
 */
using System;
using System.Collections.Generic;
using SmartPanelAddin.ContractHandlers;

namespace SmartPanelAddin.Entry.Dispatcher
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Both lookups use the default ordinal, case-sensitive string comparison. Example:
        /// Contract "Vantage.SmartEngineBiosOD" with Command "Reset" finds the contract but not the
        /// command, since Reset exists only for Tcon. It returns ErrorCode 404 with
        /// "Vantage.SmartEngineBiosOD-Reset is not supported".
        /// </summary>
        public static Evritra.VantageService.Utilities.Contract.Response HandleRequest(Evritra.VantageService.Utilities.Contract.Request req, System.Action<Evritra.VantageService.Utilities.Contract.Response> progressCallback = null)
        {
            Evritra.VantageService.Utilities.Contract.Response res;
            try
            {
                // A null Contract or Command makes the dictionary lookup throw
                // ArgumentNullException, which the catch below turns into an error response.
                if (ContractHandlerMap.ContainsKey(req.Contract) && ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                {
                    // The handler gets the raw payload and the progress callback, which is null
                    // when the caller omitted it.
                    res = ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                }
                else
                {
                    res = new Evritra.VantageService.Utilities.Contract.Response
                    {
                        ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                        ErrorCode = 404,
                        Type = Evritra.VantageService.Utilities.Contract.ResponseType.Error
                    };
                }
            }
            catch (Exception e)
            {
                // ErrorCode carries the exception's HResult, so these codes come from a different
                // range than the 404 used for unsupported commands.
                res = new Evritra.VantageService.Utilities.Contract.Response()
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message,
                    Type = Evritra.VantageService.Utilities.Contract.ResponseType.Error
                };
            }
            return res;
        }

        /// <summary>
        /// The outer key is the contract name and the inner key the command name. Several command
        /// names, such as GetAbility, appear under more than one contract and resolve to different
        /// responders.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>()
            {
                { PayloadTypes.Contract_Tcon.ContractName, new Dictionary<string, CommandHandler>
                {
                    // Esport Mode
                    { PayloadTypes.Contract_Tcon.GetAbility, TconResponder.GetAbility},
                    { PayloadTypes.Contract_Tcon.GetDynamicOD, TconResponder.GetDynamicOD},
                    { PayloadTypes.Contract_Tcon.SetDynamicOD, TconResponder.SetDynamicOD},
                    { PayloadTypes.Contract_Tcon.GetGamutType, TconResponder.GetGamutType},
                    { PayloadTypes.Contract_Tcon.SetGamutType, TconResponder.SetGamutType},
                    { PayloadTypes.Contract_Tcon.GetBeyondVision, TconResponder.GetBeyondVision},
                    { PayloadTypes.Contract_Tcon.SetBeyondVision, TconResponder.SetBeyondVision},
                    { PayloadTypes.Contract_Tcon.GetShadowBoost, TconResponder.GetShadowBoost},
                    { PayloadTypes.Contract_Tcon.SetShadowBoost, TconResponder.SetShadowBoost},
                    { PayloadTypes.Contract_Tcon.GetDisplayMode, TconResponder.GetDisplayMode},
                    { PayloadTypes.Contract_Tcon.SetDisplayMode, TconResponder.SetDisplayMode},
                    { PayloadTypes.Contract_Tcon.Reset, TconResponder.Reset}

                }
                },

                { PayloadTypes.Contract_TconColor.ContractName, new Dictionary<string, CommandHandler>
                {
                    { PayloadTypes.Contract_TconColor.GetAbility, TconColorResponder.GetAbility},
                    { PayloadTypes.Contract_TconColor.GetIs24H2OrLater, TconColorResponder.GetIs24H2OrLater},
                    { PayloadTypes.Contract_TconColor.GetColorManagerState, TconColorResponder.GetColorManagerState},
                    { PayloadTypes.Contract_TconColor.SetColorManagerState, TconColorResponder.SetColorManagerState},
                }
                },

                { PayloadTypes.Contract_BiosOD.ContractName, new Dictionary<string, CommandHandler>
                {
                    { PayloadTypes.Contract_BiosOD.GetAbility, BiosODResponder.GetAbility},
                    { PayloadTypes.Contract_BiosOD.GetODStatus, BiosODResponder.GetODStatus},
                    { PayloadTypes.Contract_BiosOD.SetODStatus, BiosODResponder.SetODStatus},
                }
                },

                // Smart Attention
                { PayloadTypes.Contract_Attention.ContractName, new Dictionary<string, CommandHandler>
                {
                    { PayloadTypes.Contract_Attention.GetAttention, SmartAttentionResponder.GetAttentionCommand},
                    { PayloadTypes.Contract_Attention.SetAttentionStatus, SmartAttentionResponder.SetAttentionStatusCommand},
                    { PayloadTypes.Contract_Attention.SetAttentionDelay, SmartAttentionResponder.SetAttentionDelayCommand},
                }
                },
            };
    }
}
