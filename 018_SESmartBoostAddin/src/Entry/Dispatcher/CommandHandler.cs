/*
 * Signature for command handlers: a payload and optional progress callback in, a Response out.
 */
using System;

using Evritra.VantageService.Utilities.Contract;

using SESmartBoostAddin.ContractHandlers;

namespace SESmartBoostAddin.Entry.Dispatcher
{
	public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
