/*
 * Defines the handler shape: a payload string and an optional progress callback, returning a
 * Response.
 */
using Evritra.VantageService.Utilities.Contract;
using System;

namespace SmartNoiseCancelledAddin.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
