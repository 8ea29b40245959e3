// Stand-in for the Windows Runtime type Windows.Services.Store.StoreRequestHelper (Windows only), used by 028_DraneVo.
// No Store exists here, so a request gets an empty reply.
using System.Threading.Tasks;

namespace Windows.Services.Store
{
    public static class StoreRequestHelper
    {
        public static Task<StoreSendRequestResult> SendRequestAsync(StoreContext context, uint requestKind, string parametersAsJson) =>
            Task.FromResult(new StoreSendRequestResult { Response = string.Empty });
    }
}
