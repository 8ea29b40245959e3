/*
 * Declares two handler delegate shapes that return a Response. One takes the payload as a string
 * and the other the whole Request, and both accept an optional Response callback that defaults to
 * null.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities;
using PelvaTia.PayloadTypes.Spectrum;
using Evritra.VantageService.Utilities.Addin;
using static PelvaTia.ContractHandlers.Spectrum.Agents.SpectrumSettingsAgent;

namespace PelvaTia.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload,
    Action<Response> progressCallback = null);

    public delegate Response CommandHandlerOnChange(Request req,
    Action<Response> progressCallback = null);
}
