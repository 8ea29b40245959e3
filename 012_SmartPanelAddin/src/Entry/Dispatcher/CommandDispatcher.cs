/*
 * Declares the handler signature the TconResponder methods match: payload in, optional progress
 * callback, Response out.
 */
using System;
using SmartPanelAddin.ContractHandlers;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;

namespace SmartPanelAddin.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
