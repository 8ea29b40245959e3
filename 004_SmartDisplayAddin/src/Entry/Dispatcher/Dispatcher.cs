/*
 * Declares the command handler's shape: a payload string and an optional progress callback in, a
 * Response out.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace SmartDisplayAddin.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
