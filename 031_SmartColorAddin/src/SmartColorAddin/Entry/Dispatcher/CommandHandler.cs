using Evritra.VantageService.Utilities.Contract;
using System;

namespace SmartColorAddin.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
