/*
 * Names three outcomes of a send: success, a server problem or a client problem.
 */
using Evritra.Uds.ClientEvents.Model;

namespace Evritra.Uds.ClientEvents.Services.Endpoints
{
    public enum SendResult
    {
        Success,
        ServerProblem,
        ClientProblem
    }
}
