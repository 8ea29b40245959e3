/*
 * Defines the command handler signature: payload in, Response out, with optional progress reports.
 */
using Evritra.VantageService.Utilities.Contract;
using System;

namespace SelveZo.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
