/*
 * Takes a string payload and returns a Response; the progress callback defaults to null.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace TalviRio.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
