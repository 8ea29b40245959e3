/*
 * Routes each request to the contract whose Name equals request.Contract and returns that
 * contract's response. A request for an unknown contract gets a 404 error whose Type is Success.
 */
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;

namespace BrivoRix.ContractHandlers
{
    public class ContractsManager
    {
        private readonly Dictionary<string, IBaseContract> _contractMap;

        public ContractsManager(IEnumerable<IBaseContract> contractList)
        {
            // ToDictionary throws ArgumentException if two contracts share a Name, for example two
            // contracts built from the same mode.
            _contractMap = contractList.ToDictionary(c => c.Name);
        }

        public Response HandleRequest(Request request, System.Action<Response> progressCallback, ref bool stopDefaultScan)
        {
            if (_contractMap.ContainsKey(request.Contract))
            {
                return _contractMap[request.Contract].HandleCommand(request.Command, request.Payload, request.ClientId, progressCallback, ref stopDefaultScan);
            }

            return new Response { ErrorDesc = request.Contract + "-" + request.Command + "-" + request.ClientId + " is not supported", ErrorCode = 404, Type = ResponseType.Success };
        }
    }
}
