/*
 * Passes each request to ContractsManager and turns any exception into an error Response holding
 * the exception's HResult and message, so the exception never reaches the host.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using BrivoRix.Common;
using BrivoRix.ContractHandlers;
using BrivoRix.PayloadTypes;

namespace BrivoRix.Entry.Dispatcher
{
    public class RequestDispatcher
    {
        private readonly ContractsManager _contractsManager;

        public RequestDispatcher(ContractsManager contractsManager)
        {
            _contractsManager = contractsManager;
        }

        public Response HandleRequest(Request request, Action<Response> progressCallback = null)
        {
            try
            {
                // A fresh flag is created for each request, and its final value is discarded.
                var stopDefaultScan = false;
                return _contractsManager.HandleRequest(request, progressCallback, ref stopDefaultScan);
            }
            catch (Exception ex)
            {
                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message
                };
            }
        }
    }
}
