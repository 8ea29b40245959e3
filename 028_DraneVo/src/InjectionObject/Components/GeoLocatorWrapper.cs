/*
 * Exposes location access requests and location status changes to script through a COM-visible
 * event source. The constructor creates one Geolocator and subscribes to StatusChanged, so every
 * status change becomes a statuschanged event with the status as JSON. RequestAccessAsync passes
 * the access result to the callback as its integer enum value.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using WidgetShared.Utilities;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;

namespace DraneVo.InjectionObject.Components
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class GeoLocatorWrapper : EventListener
    {
        private Geolocator locator;

        internal GeoLocatorWrapper(IVantageUiDispatcher dispatcher) : base(dispatcher)
        {
            locator = new Geolocator();
            locator.StatusChanged += OnLocatorOnStatusChanged;
        }

        public async Task RequestAccessAsync(object resultCallback)
        {
            var result = await Geolocator.RequestAccessAsync();
            new COMHelper(uiDispatcher).InvokeJsCallBack(resultCallback, (int)result);
        }

        private void OnLocatorOnStatusChanged(Geolocator sender, StatusChangedEventArgs args)
        {
            DispatchEvent("statuschanged", SerializeUtil.ToJson(new { status = args.Status }));
        }
    }
}
