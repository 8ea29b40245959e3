/*
 * Signature for command handlers: payload and optional progress callback in, Response out.
 */
using Evritra.VantageService.Utilities.Contract;
using System;

namespace SmartScenarioAddin.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
