/*
 * Shapes for contract command handling: a handler delegate and a named contract that dispatches
 * commands. Both take a payload, a client id, a progress callback for intermediate responses, and
 * a by-reference flag that lets a handler stop the default scan.
 */
using Evritra.VantageService.Utilities.Contract;
using System;


namespace BrivoRix.ContractHandlers
{
    /// <summary>
    /// Same parameters as HandleCommand minus the command name, so a contract can route each
    /// command to one of these.
    /// </summary>
    public delegate Response CommandHandler(
        string payload,
        string clientId,
        Action<Response> progressCallback,
        ref bool stopDefaultScan);


    public interface IBaseContract
    {
        String Name { get; }
        Response HandleCommand(
            string command,
            string payload,
            string clientId,
            Action<Response> progressCallback,
            ref bool stopDefaultScan);
    }
}
