/*
 * Defines the handler shape: a payload string and optional progress callback in, a Response out.
 */
using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using SmartPerformanceUserAddin.ContractHandlers;
namespace SmartPerformanceUserAddin.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
