/*
 * Starts each request on a new VantageRpcClient and returns it. Concurrent requests therefore
 * don't collide on one instance's running guard, and script can keep the returned client to cancel
 * that request alone.
 */
using GarneVel.RpcCommon;
using DraneVo.Features.Metrics.Helper;
using WidgetShared.Utilities;

namespace DraneVo.InjectionObject.Components.RpcClients
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class VantageRpcClientWrapper
    {
        private IVantageUiDispatcher uiDispatcher = null;
        public VantageRpcClientWrapper(IVantageUiDispatcher dispather)
        {
            uiDispatcher = dispather;
        }

        public VantageRpcClient MakeRequestAsync(string request, object successCallback, object errorCallback, object progressCallback)
        {
            // The new client shares this wrapper's dispatcher.
            VantageRpcClient client = new VantageRpcClient(this.uiDispatcher);
            client.MakeRequestAsync(request, successCallback, errorCallback, progressCallback);
            return client;
        }
    }
}
